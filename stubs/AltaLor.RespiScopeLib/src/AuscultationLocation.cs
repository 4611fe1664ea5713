// Stand-in for the RespiScope stethoscope library's listening locations (AltaLor.RespiScopeLib).
using System.Text.RegularExpressions;

namespace AltaLor.RespiScopeLib
{
    public enum AuscultationLocation
    {
        Trachea,
        High_Apical,
        High_Basal,
        High_PosteriorLeft,
        High_PosteriorRight,
        Low_Apical,
        Low_Basal,
        Low_PosteriorLeft,
        Low_PosteriorRight,
        RightLungUpper,
        RightLungLower,
        LeftLungUpper,
        LeftLungLower
    }

    public static class AuscultationLocationExtensions
    {
        /// <summary>
        /// The location's name in words, e.g. "Right Lung Upper" or "High Posterior Left".
        /// </summary>
        public static string UserFriendlyString(this AuscultationLocation location)
        {
            return Regex.Replace(location.ToString().Replace('_', ' '), "(?<=[a-z])(?=[A-Z])", " ");
        }
    }
}
