/*
 * Declares location services: geolocation authorization, position updates and country lookup.
 * Authorization is a nullable bool, both as the current value and as the result of asking.
 * AskGeolocAuthorization resolves with that value, and its changes arrive through
 * GeolocAuthorizationChanged. Location updates arrive as lists of positions.
 */
using System.Collections.Generic;
using System.Threading.Tasks;
using Jalvarex.ApiSharedPcl.Entities;

namespace Valvonix.Toolbox
{
    public interface ILocationService
    {
        /// <summary>
        /// Value is null if geoloc accreditation is pending
        /// </summary>
        bool? IsGeolocAuthorized { get; }

        Task<bool?> AskGeolocAuthorization();

        Observable<bool?> GeolocAuthorizationChanged { get; }

        void ShowAppSettings();

        Observable<IList<GeoPosition>> LocationChanged { get; }

        GeoPosition LastKnownLocation { get; }

        Task<string> GetCountryCode(GeoPosition position);
    }
}
