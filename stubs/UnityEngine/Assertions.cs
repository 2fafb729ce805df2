// Stand-in for UnityEngine.Assertions.Assert: as in Unity by default, a failed assertion is logged
// and execution goes on.
namespace UnityEngine.Assertions
{
    public static class Assert
    {
        public static void IsTrue(bool condition) => IsTrue(condition, null);

        public static void IsTrue(bool condition, string message)
        {
            if (condition) return;
            Debug.LogError("Assertion failed. Value was False" + System.Environment.NewLine + "Expected: True"
                + (string.IsNullOrEmpty(message) ? "" : System.Environment.NewLine + message));
        }
    }
}
