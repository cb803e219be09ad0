namespace Zalnevan.Core.Models
{
    /// <summary>
    /// Message audience targets: 1 students, 2 families, 3 the whole group.
    /// </summary>
    public static class ModelConstants
    {
        public const int TARGET_STUDENT = 1;
        public const int TARGET_PARENT = 2;
        public const int TARGET_ALL = 3;
    }
}
