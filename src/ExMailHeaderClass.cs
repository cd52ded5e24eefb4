namespace PelteTor
{
    /// <summary>
    /// Header record of a message read from a mail store; the list of them starts empty.
    /// </summary>
    public class ExMailHeaderClass
    {
    }
}
