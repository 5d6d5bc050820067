// Stand-in for Google Play Services (Android.Gms.Common): the services are always there.
using Android.App;
using Android.Content;

namespace Android.Gms.Common
{
    public static class ConnectionResult
    {
        public const int Success = 0;
    }

    public class GoogleApiAvailability
    {
        public static GoogleApiAvailability Instance { get; } = new GoogleApiAvailability();

        public int IsGooglePlayServicesAvailable(Context context)
        {
            return ConnectionResult.Success;
        }

        public bool IsUserResolvableError(int errorCode)
        {
            // Every nonzero code counts as resolvable here, unlike Google Play services, which
            // accepts only some codes.
            return errorCode != ConnectionResult.Success;
        }
    }

    public static class GooglePlayServicesUtil
    {
        public static Dialog GetErrorDialog(int errorCode, Activity activity, int requestCode)
        {
            return new Dialog("Google Play services error " + errorCode);
        }
    }
}
