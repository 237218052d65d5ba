/*
 * Details of a remediated item, carrying only its engine client type.
 */
using Draberia.Protection.Interop;

namespace PelvaZo.Services.Dto.Models
{
    public class ItemRemediatedDetails
    {
        public _ClientType ClientType { get; set; }
    }
}
