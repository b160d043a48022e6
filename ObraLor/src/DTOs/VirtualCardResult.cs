/*
 * Service result that also carries the VirtualCard returned by the call.
 */
using ObraLor.Models;

namespace ObraLor.DTOs
{
    public class VirtualCardResult : VirtualCardServiceResult
    {
        public VirtualCard VirtualCard { get; set; }
    }
}
