/*
 * Holds extension and static helpers for views, resources, the map and the app language. They tint
 * a button's compound drawables, look up a string resource id by name, and estimate the visible
 * map radius in metres with a fallback. They also switch the resource locale of the main activity.
 */
using System;
using Android.Content;
using Android.Content.Res;
using Android.Gms.Maps;
using Android.Graphics;
using Android.Widget;
using AndroidX.Core.Content;
using Java.Util;
using QuaroLix.Droid.Main;
using Xamarin.Essentials;
using Locale = Java.Util.Locale;

namespace QuaroLix.Droid.Base
{
    public static class Utils
    {
        public static void TintDrawable(this Button button)
        {
            // Covers the start, top, end and bottom slots; empty slots are null and are skipped.
            foreach (var drawable in button.GetCompoundDrawablesRelative())
            {
                drawable?.SetColorFilter(Android.Graphics.Color.ParseColor(button.Context.GetString(Resource.Color.zalnodorDarkBlue)), PorterDuff.Mode.SrcAtop);
            }
        }
        
        /// <summary>
        /// Looks only in the "string" resource type. It returns 0 for a null or empty name, on an
        /// exception, and when Android finds no such resource.
        /// </summary>
        public static int GetIdFromString(this Resources resources, string name, string packageName)
        {
            if (string.IsNullOrEmpty(name))
            {
                return 0;
            }

            var result = 0;

            try
            {
                result = resources.GetIdentifier(name, "string", packageName);
            }
            catch (Exception)
            {
                // ignored
            }

            return result;
        }
        
        /// <summary>
        /// Radius is the distance from the camera target to the north-east corner of the visible
        /// area, in whole metres.
        /// </summary>
        public static int GetMapRadius(this GoogleMap googleMap)
        {
            try
            {
                var corner = googleMap?.Projection?.VisibleRegion?.LatLngBounds?.Northeast;

                if (corner is not null)
                {
                    var distance = Location.CalculateDistance(new Location(googleMap.CameraPosition.Target.Latitude, googleMap.CameraPosition.Target.Longitude),
                        new Location(corner.Latitude, corner.Longitude), DistanceUnits.Kilometers);
                    
                    // Kilometres become metres, truncated. For example, 2.3456 km becomes 2345.
                    return (int) (distance * 1000);
                }
            }
            catch (Exception)
            {
                // ignored
            }

            // return default value
            return 5000;
        }

        /// <summary>
        /// Nothing happens unless the context is a MainActivity whose current language differs from
        /// culture; a null activity makes the comparison null, not false.
        /// </summary>
        public static void ChangeLang(string culture, Context context)
        {
            var currentActivity = context as MainActivity;

            if (currentActivity?.Resources.Configuration.Locale.Language.Equals(culture) == false)
            {
                var locale = new Locale(culture);

                var configuration = context.Resources.Configuration;

                // locale already the same? then don't do anything
                if (configuration.Locale.Equals(locale))
                {
                    return;
                }
                
                configuration.SetLocale(locale);
                // Also sets the Java default locale, so code that formats with the default locale
                // follows the new language.
                Locale.Default = locale;

                // Applies the new locale to this context's Resources, so strings loaded after this
                // come from the new locale.
                context.Resources.UpdateConfiguration(configuration, context.Resources.DisplayMetrics);
            }
        }
    }
}
