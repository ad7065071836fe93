namespace Welmeno.CardManager.Services
{
    /// <summary>
    /// Converts objects to and from JSON text.
    /// </summary>
    public interface IJsonConvertService
    {
        string SerializeObject<T>(T value);

        T DeserializeObject<T>(string value);
    }
}
