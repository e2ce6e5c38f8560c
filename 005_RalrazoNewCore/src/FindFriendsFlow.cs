/*
 * Holds one process-wide FlowType value that callers set and read back, starting at FlowType's
 * default.
 */
namespace Ralrazo.NewCore
{
    public static class FindFriendsFlow
    {
        private static FlowType currentFlow;

        public static FlowType GetCurrentFlow()
        {
            return currentFlow;
        }

        public static void SetCurrentFlow(FlowType flow)
        {
            currentFlow = flow;
        }
    }
}
