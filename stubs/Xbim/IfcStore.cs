// Stands in for xBIM Essentials, which the NuGet registry here does not serve: an in-memory IFC4
// model that writes itself as an ISO 10303-21 file.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Text;
using Xbim.Common;
using Xbim.Common.Step21;
using Xbim.IO;
using Xbim.Ifc4.MeasureResource;

namespace Xbim.Ifc
{
    public class XbimEditorCredentials
    {
        public string ApplicationDevelopersName { get; set; }
        public string ApplicationFullName { get; set; }
        public string ApplicationIdentifier { get; set; }
        public string ApplicationVersion { get; set; }
        public string EditorsFamilyName { get; set; }
        public string EditorsGivenName { get; set; }
        public string EditorsOrganisationName { get; set; }
    }

    public class IfcStore : IEntityCollection, IDisposable
    {
        private readonly List<PersistEntity> _entities = new();
        private readonly XbimEditorCredentials _editor;
        private XbimTransaction _transaction;

        private IfcStore(XbimEditorCredentials editor) => _editor = editor;

        /// <summary>
        /// Schema and storeType are ignored, so every store is an in-memory IFC4 model, whereas
        /// xBIM creates the schema and storage they name.
        /// </summary>
        public static IfcStore Create(XbimEditorCredentials editor, XbimSchemaVersion schema, XbimStoreType storeType) => new(editor);

        public IEntityCollection Instances => this;

        /// <summary>
        /// The name is ignored here, though xBIM keeps it on the transaction.
        /// </summary>
        public XbimTransaction BeginTransaction(string name) => _transaction = new XbimTransaction(_entities);

        public T New<T>(Action<T> init = null) where T : PersistEntity, new()
        {
            if (_transaction is not { IsOpen: true })
                throw new InvalidOperationException("Entities can only be created inside a transaction.");
            var entity = new T { EntityLabel = _entities.Count + 1, Model = this };
            _entities.Add(entity);
            init?.Invoke(entity);
            return entity;
        }

        public IEnumerable<T> OfType<T>() => _entities.OfType<T>();

        /// <summary>
        /// Writes the header, then one line per entity holding its explicit attributes in schema
        /// order.
        /// </summary>
        public void SaveAs(string fileName, StorageType storageType)
        {
            // storageType is ignored and the file is always written as STEP text, whereas xBIM
            // also saves IFC-XML or zipped IFC when asked.
            var text = new StringBuilder("ISO-10303-21;\nHEADER;\nFILE_DESCRIPTION(('ViewDefinition [CoordinationView]'),'2;1');\n");
            text.Append("FILE_NAME(").AppendJoin(",", new object[]
            {
                Path.GetFileName(fileName), DateTime.Now.ToString("s"),
                new[] { $"{_editor.EditorsGivenName} {_editor.EditorsFamilyName}" }, new[] { _editor.EditorsOrganisationName },
                $"{_editor.ApplicationIdentifier} {_editor.ApplicationVersion}", $"{_editor.ApplicationDevelopersName} {_editor.ApplicationFullName}", ""
            }.Select(Format)).Append(");\nFILE_SCHEMA(('IFC4'));\nENDSEC;\nDATA;\n");
            foreach (var entity in _entities)
            {
                var type = entity.GetType();
                var values = AttributeNames(type).Select(n => n == "*" ? "*" : Format(type.GetProperty(n)?.GetValue(entity)));
                text.Append($"#{entity.EntityLabel}={type.Name.ToUpperInvariant()}(").AppendJoin(",", values).Append(");\n");
            }
            text.Append("ENDSEC;\nEND-ISO-10303-21;\n");
            File.WriteAllText(fileName, text.ToString());
        }

        /// <summary>
        /// Releases nothing, unlike xBIM, where disposing the store closes its model.
        /// </summary>
        public void Dispose() { }

        private static IEnumerable<string> AttributeNames(Type type)
        {
            if (type == typeof(PersistEntity)) return [];
            var express = type.GetCustomAttribute<ExpressAttribute>();
            var names = express?.Names ?? [];
            return express is { Whole: true } ? names : AttributeNames(type.BaseType).Concat(names);
        }

        private static string Format(object value) => value switch
        {
            null => "$",
            string s => "'" + Encode(s) + "'",
            bool b => b ? ".T." : ".F.",
            Enum e => $".{e}.",
            double d => Real(d),
            PersistEntity e => "#" + e.EntityLabel,
            IfcValue v => $"{v.GetType().Name.ToUpperInvariant()}({Format(v.GetType().GetProperty("Value").GetValue(v))})",
            IEnumerable list => "(" + string.Join(",", list.Cast<object>().Select(Format)) + ")",
            _ => Convert.ToString(value, CultureInfo.InvariantCulture)
        };

        /// <summary>
        /// A real always holds a decimal point: 400 gives "400." and 1E-05 gives "1.E-05".
        /// </summary>
        private static string Real(double d)
        {
            var s = d.ToString("R", CultureInfo.InvariantCulture);
            if (s.Contains('.')) return s;
            var e = s.IndexOf('E');
            return e < 0 ? s + "." : s.Insert(e, ".");
        }

        /// <summary>
        /// Doubles quotes and backslashes, and writes each character outside printable ASCII as
        /// \X2\hhhh\X0\, so "Оси" gives "\X2\041E\X0\\X2\0441\X0\\X2\0438\X0\".
        /// </summary>
        private static string Encode(string s)
        {
            var text = new StringBuilder();
            foreach (var c in s)
                text.Append(c is < ' ' or > '~' ? $"\\X2\\{(int)c:X4}\\X0\\" : c is '\'' or '\\' ? new string(c, 2) : c.ToString());
            return text.ToString();
        }
    }
}
