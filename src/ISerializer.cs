/// <summary>
/// An object that SerializerManager caches on disk under its Key.
/// </summary>
public interface ISerializer
{
	string Key { get; set; }
}
