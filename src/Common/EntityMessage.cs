/*
 * Carries one entity together with an EntityMessageType value, so a single object can report what
 * happened to which entity.
 */
namespace Galvalia.Common
{
    public class EntityMessage<TEntity>
    {
        public TEntity Entity { get; private set; }
        public EntityMessageType MessageType { get; private set; }

        /// <summary>
        /// Both properties have private setters, so outside code sees the pair fixed once
        /// construction finishes.
        /// </summary>
        public EntityMessage(TEntity entity, EntityMessageType messageType)
        {
            Entity = entity;
            MessageType = messageType;
        }
    }
}
