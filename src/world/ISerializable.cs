/*
 * Declares conversion to and from an untyped object, so each implementer's serialize output must
 * be accepted by its own deserialize.
 */
namespace world
{
	public interface ISerializable
	{
		object serialize();

		void deserialize(object data);
	}
}
