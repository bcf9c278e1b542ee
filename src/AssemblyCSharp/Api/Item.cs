namespace AssemblyCSharp.Api
{
    public enum Category
    {
        Spinner,
        Reward,
        YouTuber
    }

    public enum ItemObtainChannel
    {
        BuySucceed
    }

    /// <summary>
    /// A skin of the shop; its id is also the spinner's textureId.
    /// </summary>
    public class Item
    {
        public int id;
        public string name;
        public Category category;
    }
}
