/*
 * Checks and requests runtime permissions through the permissions plugin. The session's
 * IsPermissionRequested flag is raised while a request is in progress and lowered afterwards.
 * Warning dialogs go through EasyDialog with localized button texts. Instance creates one shared
 * object on first access, using the default session and plugin.
 */
using System;
using System.Threading.Tasks;
using Microsoft.AppCenter.Crashes;
using Plugin.Permissions;
using Plugin.Permissions.Abstractions;
using Taxi.Networking;
using Taxi.Resx;

namespace Taxi.Utilities
{
    public class EasyPermissions
    {
        private static EasyPermissions _instance;
        public static EasyPermissions Instance => _instance ?? (_instance = new EasyPermissions());

        private readonly TaxiSession _session;
        private readonly IPermissions _permissions;

        /// <summary>
        /// Null arguments fall back to the shared TaxiSession and CrossPermissions.Current, so
        /// callers can pass substitutes.
        /// </summary>
        public EasyPermissions(TaxiSession taxiSession = null, IPermissions permissions = null)
        {
            _session = taxiSession ?? Core.Singletone<TaxiSession>.Instance;
            _permissions = permissions ?? CrossPermissions.Current;
        }

        public async Task<bool> IsGranted<T>() where T : Plugin.Permissions.BasePermission, new()
        {
            return (await _permissions
                        .CheckPermissionStatusAsync<T>())
                        .Equals(PermissionStatus.Granted);
        }

        public async Task<bool> CheckAndRequestPermission<T>(Permission permission, string rationalExplanation, string deniedWarning = null)
        where T : Plugin.Permissions.BasePermission, new()
        {
            _session.IsPermissionRequested = true;

            var permissionStatus = (await _permissions.CheckPermissionStatusAsync<T>());
            try
            {
                if (!permissionStatus.Equals(PermissionStatus.Granted))
                {
                    var request = await _permissions.RequestPermissionAsync<T>();

                    // If the platform asks for a rationale after the first request, the
                    // explanation is shown and the request is repeated once; the second answer
                    // replaces the first.
                    if (await _permissions.ShouldShowRequestPermissionRationaleAsync(permission))
                    {
                        await EasyDialog.ShowWarningDialog(rationalExplanation, AppResources.DialogOk);

                        request = await _permissions.RequestPermissionAsync<T>();
                    }

                    permissionStatus = request;
                }

                // Only an explicit Denied shows the warning; other non-granted states, or a null
                // deniedWarning, show nothing.
                if (permissionStatus.Equals(PermissionStatus.Denied) && !(deniedWarning is null))
                {
                    await EasyDialog.ShowWarningDialog(deniedWarning, AppResources.DialogCancel);
                }
            }
            catch (Exception e)
            {
                // Failures are reported and swallowed; the result then reflects the last status
                // assigned before the failing step.
                Crashes.TrackError(e);
            }

            _session.IsPermissionRequested = false;
            return permissionStatus == PermissionStatus.Granted;
        }

        public async Task<bool> CheckAndRequestLocationWhenInUsePermissionOnIOS14()
        {
            _session.IsPermissionRequested = true;
            // The request is not awaited; the loop below polls every 50 ms until the status leaves
            // Unknown, and that status is returned.
            CrossPermissions.Current.RequestPermissionAsync<LocationWhenInUsePermission>();

            PermissionStatus permissionStatus;
            while ((permissionStatus = await CrossPermissions.Current.CheckPermissionStatusAsync<LocationWhenInUsePermission>()) == PermissionStatus.Unknown)
            {
                await Task.Delay(50);
            }

            _session.IsPermissionRequested = false;
            return permissionStatus == PermissionStatus.Granted;
        }
    }
}
