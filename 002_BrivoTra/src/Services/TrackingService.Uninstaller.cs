using System;
using BrivoTra.Classes;

namespace BrivoTra.Services
{
    /// <summary>
    /// Tracking events of the uninstaller.
    /// </summary>
    public static partial class TrackingService
    {
        /// <summary>
        /// Sent when the user confirms the removal; its caller does not look at TrackingEnabled,
        /// so it does here.
        /// </summary>
        internal static void Uninstall()
        {
            if (!StateService.TrackingEnabled)
            {
                return;
            }
            var call = TrackingCall.Create("Uninstall");
            call.AddCustomValue("accid", (Double)StateService.AccountId);
            call.AddCustomValue("gameaccid", (Double)StateService.GameAccountId);
            TrackingService.Send(call);
        }
    }
}
