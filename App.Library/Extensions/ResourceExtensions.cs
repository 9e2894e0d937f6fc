/*
 * Maps a YPImageStatusType to a fixed Dutch error message. The two VERBINDFOUT statuses each get
 * their own text, and every other status falls to the default message.
 */
namespace App.Extensions
{
    using DataModel.Data;
    public static class ResourceExtensions
    {
        public static string GetResourceFromYPImageError(YPImageErrorResponseMessage.YPImageStatusType status)
        {
            switch(status)
            {
                case YPImageErrorResponseMessage.YPImageStatusType.VERBINDFOUT:
                    return "Fout tijdens inloggen.";
                case YPImageErrorResponseMessage.YPImageStatusType.VERBINDFOUTCONNECTION:
                    return "Fout tijdens verbinden.";
                default:
                    return "Fout in simulatie.";
            }
        }
    }
}
