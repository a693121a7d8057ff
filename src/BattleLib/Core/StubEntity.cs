/*
 * Lightweight IEntity that forwards Id, name, position and sprite to a wrapped entity and records
 * that entity's type name in BaseType. The wrapped object is kept out of JSON, so serialized stubs
 * carry only the forwarded values and BaseType. When a stub is read back, they are written into a
 * fresh Entity.
 */
using System;
using BattleLib.Core.Interface;
using Newtonsoft.Json;

namespace BattleLib.Core
{
    /// <summary>
    /// A stub entity is a thing that has infos on the entity record.
    /// It can be "resolved" to the real entity by searching on the db
    /// using Locator and ID
    /// </summary>
    [Serializable]
    public class StubEntity : IEntity
    {
        /// <summary>
        /// Excluded from JSON. Every forwarded property reads from and writes into this object.
        /// </summary>
        [JsonIgnore]
        public IEntity Linked { get; private set; }

        public string Id { get => Linked.Id; set => Linked.Id = value; }
        public double Latitudine { get => Linked.Latitudine; set => Linked.Latitudine = value; }
        public double Longitude { get => Linked.Longitude; set => Linked.Longitude = value; }
        public string Name { get => Linked.Name; set => Linked.Name = value; }
        public string OverworldSprite { get => Linked.OverworldSprite; set => Linked.OverworldSprite = value; }

        public bool HasValidID()
        {
            return Linked.HasValidID();
        }
        private string _baseType;
        public string BaseType { get => _baseType; set => _baseType = value; }



        /// <summary>
        /// Wraps a new Entity so the forwarding setters have a target, as during deserialization.
        /// BaseType starts as "Entity" until it is overwritten.
        /// </summary>
        public StubEntity()
        {
            Linked = new Entity();
            _baseType = Linked.GetType().Name;
        }

        /// <summary>
        /// Wraps e directly. A null e throws here, because its type name is read at once.
        /// </summary>
        public StubEntity(IEntity e)
        {
            Linked = e;
            _baseType = Linked.GetType().Name;
        }


        public override int GetHashCode()
        {
            // Hashes the forwarded Id, so a null Id throws.
            return Id.GetHashCode();
        }


        public override bool Equals(object obj)
        {
            if (obj == null) return false;
            // Only another StubEntity with the same Id is equal; a plain Entity with that Id is
            // not.
            if (obj is StubEntity && (obj as StubEntity).Id == Id)
                return true;
            else
                return false;
        }

        public override string ToString()
        {
            // The base here is object, so the result is "[STUB]" followed by the type's full name,
            // not the entity's Name or Id.
            return "[STUB]" + base.ToString();
        }



    }
}
