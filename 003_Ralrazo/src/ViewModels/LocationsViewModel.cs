/*
 * Loads Foursquare venues near the device's last known position and lets the user search among
 * them or create a named location of their own there. Initialize asks LocationHelper for the last
 * position. GotGPSCoordinate stores it and requests venues with an empty query. UpdateLocations
 * maps each returned venue into a Location tagged with the response's request id. FindLocation
 * repeats the request using SearchQuery. CreateLocation builds a user-sourced Location at the
 * stored coordinate and hands it to LocationsPage. Coordinate and RequestId are set by callbacks
 * and read by later user actions.
 */
using System;
using System.Collections.Generic;
using System.Device.Location;
using System.Globalization;
using System.Linq;
using Ralrazo.Localization;
using Ralrazo.Models;
using Ralrazo.NewCore;
using Ralrazo.NewCore.Interfaces;
using Ralrazo.NewCore.Logging;
using Ralrazo.NewCore.ViewModels;
using Ralrazo.Helpers;
using Ralrazo.NewCore.Contracts.Responses;
using Ralrazo.Views;

namespace Ralrazo.ViewModels
{
    public class LocationsViewModel : ViewModelBase
    {
        private List<Ralrazo.NewCore.Location> locations;
        private string searchQuery;
        private bool noResults;
        /// <summary>
        /// Last known position; stays null until the location helper calls back, and FindLocation
        /// and CreateLocation do nothing while it is null.
        /// </summary>
        GeoCoordinate Coordinate;
        /// <summary>
        /// Request id of the last successful venue response; it is copied into every mapped venue
        /// and into user-created locations, and stays null until the first response arrives.
        /// </summary>
        string RequestId;

        public List<Ralrazo.NewCore.Location> Locations
        {
            get { return locations; }
            set { SetProperty(ref locations, value, "Locations", false); }
        }

        public string SearchQuery
        {
            get { return searchQuery; }
            set
            {
                // CreateText and FindText are formatted from SearchQuery, so their change
                // notifications are raised too.
                SetProperty(ref searchQuery, value, "SearchQuery", false);
                OnPropertyChanged("CreateText");
                OnPropertyChanged("FindText");
            }
        }

        public string CreateText
        {
            get { return string.Format(StringLibrary.Location_Label_Create, SearchQuery); }
        }

        public string FindText
        {
            get { return string.Format(StringLibrary.Location_Label_Find, SearchQuery); }
        }

        public bool NoResults
        {
            get { return noResults; }
            set { SetProperty(ref noResults, value, "NoResults", false); }
        }

        public LocationsViewModel(IUiOperations uiOperations)
        {
            Initialize();
        }

        private void Initialize()
        {
            // Loading stays on until UpdateLocations handles the first venue response or its
            // error.
            IsLoading = true;
            Locations = new List<Ralrazo.NewCore.Location>();
            NoResults = false;

            LocationHelper.GetInstance().GetLastLocation(GotGPSCoordinate);
        }

        private void GotGPSCoordinate(GeoCoordinate coordinate)
        {
            Coordinate = coordinate;
            GetLocations(coordinate);
        }

        private void GetLocations(GeoCoordinate coordinate)
        {
            if(coordinate == null)
                return;

            var model = new FoursquareModel();
            // InvariantCulture keeps the decimal point as '.', so a latitude of 47.6 is sent as
            // "47.6" even under a locale that writes "47,6".
            model.GetVenuesForCoordinate(coordinate.Latitude.ToString(CultureInfo.InvariantCulture),
                coordinate.Longitude.ToString(CultureInfo.InvariantCulture), "", UpdateLocations);
        }

        private void UpdateLocations(FoursquareResponse response, Exception e)
        {
            if (e != null)
            {
                IsLoading = false;
                UiOperations.ShowErrorMessage(StringLibrary.Locations_FailedMessage);
                return;
            }

            // The request id is kept in a field so that CreateLocation can attach it later.
            RequestId = response.Meta.RequestId;

            var result = response.Response.Venues.Select(venue => new Ralrazo.NewCore.Location
            {
                Address = venue.Location.Address,
                ExternalSource = "foursquare",
                FoursquareId = venue.Id,
                Latitude = venue.Location.Lat,
                Longitude = venue.Location.Lng,
                Name = venue.Name,
                FoursquareRequestId = RequestId
            }
                ).ToList();

            Locations = result;

            // NoResults is only ever set to true here; SetSearchQuery clears it when a non-empty
            // query is typed.
            if (Locations.Any() == false)
            {
                NoResults = true;
            }
            IsLoading = false;
        }

        public void SetSearchQuery(string query)
        {
            SearchQuery = query;
            // Clearing the query reloads the unfiltered venue list for the stored position; a null
            // position makes GetLocations return without a request.
            if (string.IsNullOrEmpty(query))
            {
                GetLocations(Coordinate);
            }
            else
            {
                NoResults = false;
            }
        }

        public void FindLocation()
        { 
             if (Coordinate == null)
                 return;
             IsLoading = true;
             var model = new FoursquareModel();
             model.GetVenuesForCoordinate(Coordinate.Latitude.ToString(CultureInfo.InvariantCulture),
                 Coordinate.Longitude.ToString(CultureInfo.InvariantCulture), SearchQuery, UpdateLocations);

            // The query is cleared after the request has started, which also refreshes CreateText
            // and FindText.
            SearchQuery = "";
        }

        public void CreateLocation()
        {
            if (Coordinate == null)
                return;
            // The source is "user-" followed by the current user's key, so a key of 42 gives
            // "user-42".
            string sourceId = "user-" + App.ApiModel.GetCurrentUserInfo(false).Key;
            var loc = new Ralrazo.NewCore.Location()
                {
                    Name = SearchQuery,
                    Latitude = Coordinate.Latitude,
                    Longitude = Coordinate.Longitude,
                    ExternalSource = sourceId,
                    FoursquareRequestId = RequestId
                };

            var screen = UiOperations as LocationsPage;
            if (screen != null)
            {
                // The location is only handed on when the UI object is a LocationsPage; otherwise
                // it is built and dropped.
                screen.SendVenue(loc);
            }
        }
    }
}
