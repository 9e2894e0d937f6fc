/*
 * Defines three role names as compile-time string constants for comparison.
 */
namespace DataModel.Control
{
    public static class UserRoles
    {
        public const string Acknowledge = "Acknowledge";
        public const string Assign = "Assign";
        public const string ChangeSetPoint = "SetPoint";
    }
}
