/*
 * Base contract under which every entity is identified by its Serial.
 */
namespace BELRIRA.Legacy.Entities
{
    public interface IEntity
    {
        Serial Serial { get; }
    }
}
