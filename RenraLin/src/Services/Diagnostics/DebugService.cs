/*
 * Counts calls in a total shared by every instance and reports debug mode on once that total
 * reaches this instance's threshold.
 */
using RenraLin.Services.Diagnostics.Abstraction;

namespace RenraLin.Services.Diagnostics
{
    public class DebugService : IDebugService
    {
        /// <summary>
        /// Static, so increments made through any instance count toward every threshold.
        /// </summary>
        static int _count = 0;
        readonly int _countThreshold;

        public DebugService(int countThreshold)
        { 
            _countThreshold = countThreshold;
        }

        public void IncrementCount()
        {
            _count++;
        }

        public bool IsDebugOn =>_count >= _countThreshold;
    }
}
