namespace Calbelia
{
    /// <summary>
    /// Denotes a type with an ID.
    /// </summary>
    /// <typeparam name="TId">The type of ID.</typeparam>
    public interface IIdentifiable<out TId>
    {
        /// <summary>
        /// TId is covariant, so an IIdentifiable&lt;string&gt; can be used as
        /// IIdentifiable&lt;object&gt;.
        /// </summary>
        TId Id { get; }
    }
}
