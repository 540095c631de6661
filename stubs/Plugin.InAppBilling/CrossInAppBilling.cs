// Stand-in for Plugin.InAppBilling's CrossInAppBilling: the one billing service, made again after
// Dispose.
namespace Plugin.InAppBilling
{
    public static class CrossInAppBilling
    {
        static InAppBillingImplementation current;

        public static InAppBillingImplementation Current => current ??= new InAppBillingImplementation();

        public static void Dispose() => current = null;
    }
}
