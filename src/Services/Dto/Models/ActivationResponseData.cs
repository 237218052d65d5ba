/*
 * Result of a licence activation: the redeem method used and the engine's return code.
 */
using Draberia.Protection.Interop;

namespace PelvaZo.Services.Dto.Models
{
    public class ActivationResponseData
    {
        public _LicenseRedeemMethod LicenseRedeemMethod { get; set; }
        public _ReturnCode ReturnCode { get; set; }
    }
}
