namespace PelteTor
{
    /// <summary>
    /// The product whose title captions the program's messages.
    /// </summary>
    public class Product
    {
		public string pd_title { get; set; }
	}
}
