// Stands in for xBIM Essentials, which the NuGet registry here does not serve: the model's base
// types, its transactions and the enumerations that open and save a model.
using System;
using System.Collections.Generic;
using Xbim.Ifc;

namespace Xbim.Common
{
    /// <summary>
    /// An entity of a model, numbered from 1 in order of creation.
    /// </summary>
    public abstract class PersistEntity
    {
        public int EntityLabel { get; internal set; }

        public IfcStore Model { get; internal set; }
    }

    public interface IEntityCollection
    {
        /// <summary>
        /// Creates an entity inside the open transaction, numbers it and runs init on it.
        /// </summary>
        T New<T>(Action<T> init = null) where T : PersistEntity, new();

        IEnumerable<T> OfType<T>();
    }

    /// <summary>
    /// Entities may be created only while a transaction is open; disposing one that was not
    /// committed removes the entities created in it.
    /// </summary>
    public sealed class XbimTransaction : IDisposable
    {
        private readonly List<PersistEntity> _entities;
        private readonly int _start;
        private bool _committed;

        internal XbimTransaction(List<PersistEntity> entities)
        {
            _entities = entities;
            _start = entities.Count;
        }

        internal bool IsOpen { get; private set; } = true;

        public void Commit() => _committed = true;

        public void Dispose()
        {
            if (!_committed) _entities.RemoveRange(_start, _entities.Count - _start);
            IsOpen = false;
        }
    }

    /// <summary>
    /// The explicit attributes that a class adds to its base's, in schema order, separated by
    /// spaces; "*" marks one that the schema derives. Whole lists every attribute of the class,
    /// its base's included.
    /// </summary>
    [AttributeUsage(AttributeTargets.Class, Inherited = false)]
    public sealed class ExpressAttribute(string names) : Attribute
    {
        public string[] Names { get; } = names.Split(' ');

        public bool Whole { get; init; }
    }

    public enum ProjectUnits
    {
        SIUnitsUK
    }
}

namespace Xbim.Common.Step21
{
    public enum XbimSchemaVersion
    {
        Ifc4
    }
}

namespace Xbim.IO
{
    public enum XbimStoreType
    {
        InMemoryModel
    }

    public enum StorageType
    {
        Ifc
    }
}
