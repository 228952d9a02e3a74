/*
 * Keeps game entities indexed by serial and by type, and treats deletion as a flag that the
 * collection acts on later. AEntity.Delete only marks an entity; EntityCollection.Update then
 * removes marked entities from both indexes. Add files each entity under its own runtime type and
 * every base type below object, so the AEntity list holds every entity and All<T> filters that
 * list. While an update is running, Add queues entities, and Update adds them once removal has
 * finished.
 */
using System.Linq;

namespace BELRIRA.Core.Data.Entities
{
    internal abstract class AEntity
    {
        private bool _IsDeleted;
        public Serial Serial { get; protected set; }
        public bool IsDeleted { get { return _IsDeleted; } }

        public override string ToString()
        {
            return string.Format("{0} ({1})", GetType().Name, Serial);
        }

        /// <summary>
        /// Calls after the first do nothing, so OnDelete runs at most once per entity.
        /// </summary>
        public void Delete()
        {
            if (!_IsDeleted)
            {
                _IsDeleted = true;
                OnDelete();
            }
        }
        protected virtual void OnDelete() { }

        protected AEntity() { }
        protected AEntity(Serial serial) { Serial = serial; }

        /// <summary>
        /// Reads one 7-bit integer and ignores it, matching the single zero that Serialize writes.
        /// </summary>
        internal virtual void Deserialize(BELRIRA.Core.IO.IReader reader) { reader.Read7BitInt(); }
        internal virtual void Serialize(BELRIRA.Core.IO.IWriter writer) { writer.Write7BitInt(0); }
    }

    internal class EntityCollection
    {
        private readonly global::System.Collections.Generic.Dictionary<Serial, AEntity> _AllEntities = new global::System.Collections.Generic.Dictionary<Serial, AEntity>();
        private readonly global::System.Collections.Generic.Dictionary<global::System.Type, global::System.Collections.Generic.List<AEntity>> _EntitiesByType = new global::System.Collections.Generic.Dictionary<global::System.Type, global::System.Collections.Generic.List<AEntity>>();

        /// <summary>
        /// Counts nested updates: BeginUpdate increments it, and EndUpdate decrements it but never
        /// below zero. Add queues entities while it is above zero.
        /// </summary>
        private uint _EntitiesCollectionIsLocked = 0;
        private readonly global::System.Collections.Generic.List<AEntity> _EntitiesQueued = new global::System.Collections.Generic.List<AEntity>();
        private readonly global::System.Collections.Generic.List<AEntity> _EntitiesToRemove = new global::System.Collections.Generic.List<AEntity>();

        private AEntity _Last;
        public AEntity Last { get { return _Last; } }

        internal AEntity this[Serial serial]
        {
            get
            {
                if (!_AllEntities.TryGetValue(serial, out AEntity e))
                {
                    return null;
                }
                return e;
            }
        }
        internal T Get<T>(Serial serial) where T : AEntity
        {
            return (T)this[serial];
        }

        internal int Count { get { return _AllEntities.Count; } }

        internal T Add<T>(T entity) where T : AEntity
        {
            // Last is set even when the entity is already present or is only queued.
            _Last = entity;
            // Skips an entity that is already stored under any serial; this check scans every
            // value.
            if (_AllEntities.Values.Contains(entity)) { return entity; }
            if (_EntitiesCollectionIsLocked > 0) { _EntitiesQueued.Add(entity); }
            else
            {
                // A deleted entity under the same serial is replaced. A live one is kept, and
                // Dictionary.Add then throws on the duplicate key.
                if (_AllEntities.TryGetValue(entity.Serial, out AEntity old) && old.IsDeleted)
                {
                    _AllEntities.Remove(old.Serial);
                    foreach (global::System.Collections.Generic.List<AEntity> x in _EntitiesByType.Values) { x.Remove(old); }
                }
                _AllEntities.Add(entity.Serial, entity);
                global::System.Type t = entity.GetType();
                // For a class C : B : AEntity, the entity goes into the lists for C, B and
                // AEntity.
                do
                {
                    if (!_EntitiesByType.ContainsKey(t)) { _EntitiesByType.Add(t, new global::System.Collections.Generic.List<AEntity>()); }
                    _EntitiesByType[t].Add(entity);
                    t = t.BaseType;
                }
                while (t != typeof(object));
            }
            return entity;
        }

        internal global::System.Collections.Generic.IEnumerable<AEntity> All()
        {
            return All<AEntity>();
        }
        internal global::System.Collections.Generic.IEnumerable<T> All<T>() where T : AEntity
        {
            // Because this is an iterator, the lock stays held until the caller finishes or
            // disposes the enumeration.
            lock (_AllEntities)
            {
                // The AEntity key appears on the first Add and survives Clear, which only empties
                // the lists.
                if (!_EntitiesByType.ContainsKey(typeof(AEntity)))
                {
                    yield break;
                }
                foreach (AEntity val in _EntitiesByType[typeof(AEntity)])
                {
                    if (val is T && !val.IsDeleted)
                    {
                        yield return (T)val;
                    }
                }
            }
        }

        internal void Clear(bool deleteEntities = true, AEntity retained = null)
        {
            lock (_AllEntities)
            {
                foreach (global::System.Collections.Generic.List<AEntity> entities in _EntitiesByType.Values) { entities.Clear(); }
                foreach (AEntity entity in _AllEntities.Values)
                {
                    if (deleteEntities)
                    {
                        // With retained null, every entity is deleted; otherwise only entities
                        // sharing its serial are spared.
                        if (entity?.Serial != retained?.Serial) { entity.Delete(); }
                    }
                }
                _AllEntities.Clear();
                // Retained goes back through Add, so it is queued instead if an update is in
                // progress.
                if (retained != null) { Add(retained); }
            }
        }

        private void BeginUpdate() { _EntitiesCollectionIsLocked++; }
        private void EndUpdate() { if (_EntitiesCollectionIsLocked > 0) { _EntitiesCollectionIsLocked--; } }
        internal void Update(double totalSeconds, double frameSeconds)
        {
            BeginUpdate();
            // Deleted entities are gathered first and removed afterwards, because the dictionary
            // cannot change while it is being enumerated.
            foreach (AEntity entity in _AllEntities.Values) { if (entity.IsDeleted) { _EntitiesToRemove.Add(entity); } }
            foreach (AEntity e in _EntitiesToRemove)
            {
                _AllEntities.Remove(e.Serial);
                foreach (global::System.Collections.Generic.List<AEntity> x in _EntitiesByType.Values) { x.Remove(e); }
            }
            _EntitiesToRemove.Clear();
            EndUpdate();
            // Queued entities are added only after EndUpdate, so with the counter back at zero
            // they go straight into the indexes.
            foreach (AEntity x in _EntitiesQueued) { Add(x); }
            _EntitiesQueued.Clear();
        }
    }
}
