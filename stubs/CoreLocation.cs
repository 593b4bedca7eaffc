// Stands in for Apple's CoreLocation (the .NET for Mac Catalyst binding), used only to hold the
// location permission a Wi-Fi scan needs. Location services are on and the permission is
// granted: AuthorizationStatus is AuthorizedAlways, also after RequestWhenInUseAuthorization,
// which tells the delegate.
using Foundation;

namespace CoreLocation
{
    public enum CLAuthorizationStatus
    {
        NotDetermined = 0,
        Restricted = 1,
        Denied = 2,
        Authorized = 3,
        AuthorizedAlways = 3,
        AuthorizedWhenInUse = 4,
    }

    public class CLLocationManagerDelegate : NSObject
    {
        public virtual void AuthorizationChanged(CLLocationManager manager, CLAuthorizationStatus status)
        {
        }
    }

    public class CLLocationManager : NSObject
    {
        public static bool LocationServicesEnabled => true;

        public CLAuthorizationStatus AuthorizationStatus { get; private set; } = CLAuthorizationStatus.AuthorizedAlways;

        public CLLocationManagerDelegate Delegate { get; set; }

        public void RequestWhenInUseAuthorization()
        {
            AuthorizationStatus = CLAuthorizationStatus.AuthorizedAlways;
            Delegate?.AuthorizationChanged(this, AuthorizationStatus);
        }

        public void StartUpdatingLocation()
        {
        }

        public void StopUpdatingLocation()
        {
        }
    }
}
