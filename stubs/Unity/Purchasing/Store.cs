// Stand-in only (no Unity counterpart): the billing stand-in's test switch; only a test's own ApproveNext() makes the next purchase paid.
namespace StandIn
{
    public static class Store
    {
        private static bool _approveNext;

        static Store()
        {
            World.Resetting += () => _approveNext = false;
        }

        /// <summary>The next InitiatePurchase is paid: the store answers ProcessPurchase instead of OnPurchaseFailed.</summary>
        public static void ApproveNext()
        {
            _approveNext = true;
        }

        internal static bool TakeApproval()
        {
            var approved = _approveNext;
            _approveNext = false;
            return approved;
        }
    }
}
