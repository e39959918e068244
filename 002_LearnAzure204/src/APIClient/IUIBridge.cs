namespace LearnAzure204
{
    /// <summary>
    /// A screen that an API call blocks while it runs and unblocks when it ends.
    /// </summary>
    public interface IUIBridge
    {
        void BlockContent();
        void UnblockContent();
    }

    /// <summary>
    /// A bridge for calls made without a screen: it blocks nothing.
    /// </summary>
    public class DummyUIBridge : IUIBridge
    {
        public static DummyUIBridge Instance { get; } = new DummyUIBridge();

        public void BlockContent() { }
        public void UnblockContent() { }
    }
}
