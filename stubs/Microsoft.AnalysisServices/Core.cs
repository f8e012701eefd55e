// Stand-in for Analysis Management Objects (AMO), the Analysis Services object model, which no
// registry serves: only the objects and members that Welralix's cube builders call. It keeps the
// object tree (collections by name and ID, parent links) and writes a database as XMLA text; no
// Analysis Services server runs here, so Server.Connect refuses.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Data.OleDb;
using System.Text;

namespace Microsoft.AnalysisServices
{
    /// <summary>Marks a property that links to another part of the tree and is not scripted.</summary>
    [AttributeUsage(AttributeTargets.Property)]
    internal sealed class LinkAttribute : Attribute
    {
    }

    public abstract class ModelComponent
    {
        /// <summary>The object whose collection holds this one.</summary>
        internal ModelComponent Owner { get; set; }
    }

    public abstract class NamedComponent : ModelComponent
    {
        public string Name { get; set; }
        public string ID { get; set; }
        public string Description { get; set; }
    }

    public abstract class MajorObject : NamedComponent
    {
    }

    /// <summary>Objects found by index, by ID (the string indexer and Find) or by name.</summary>
    public class NamedCollection<T> : IEnumerable<T> where T : NamedComponent
    {
        private readonly List<T> items = new List<T>();
        private readonly ModelComponent owner;

        internal NamedCollection(ModelComponent owner)
        {
            this.owner = owner;
        }

        public T this[int index]
        {
            get { return items[index]; }
        }

        public T this[string id]
        {
            get
            {
                T item = Find(id);
                if (item == null) throw new ArgumentException("No object of the collection has the ID '" + id + "'.", "id");
                return item;
            }
        }

        public T Find(string id)
        {
            return items.Find(i => i.ID == id);
        }

        public T FindByName(string name)
        {
            return items.Find(i => i.Name == name);
        }

        public T GetByName(string name)
        {
            T item = FindByName(name);
            if (item == null) throw new ArgumentException("No object of the collection has the name '" + name + "'.", "name");
            return item;
        }

        /// <summary>Adds an object; its name and ID must be new to the collection.</summary>
        public T Add(T item)
        {
            if (FindByName(item.Name) != null || Find(item.ID) != null)
                throw new InvalidOperationException("The collection already has an object named '" + item.Name + "' or with the ID '" + item.ID + "'.");
            item.Owner = owner;
            items.Add(item);
            OnAdded(item);
            return item;
        }

        internal virtual void OnAdded(T item)
        {
        }

        public IEnumerator<T> GetEnumerator()
        {
            return items.GetEnumerator();
        }

        IEnumerator IEnumerable.GetEnumerator()
        {
            return items.GetEnumerator();
        }
    }

    /// <summary>A collection whose Add(name) makes a new object with that name as its ID.</summary>
    public class NewingCollection<T> : NamedCollection<T> where T : NamedComponent, new()
    {
        internal NewingCollection(ModelComponent owner) : base(owner)
        {
        }

        public T Add(string name)
        {
            return Add(name, name);
        }

        public T Add(string name, string id)
        {
            T item = new T();
            item.Name = name;
            item.ID = id;
            return Add(item);
        }
    }

    /// <summary>An ordered list of unnamed parts.</summary>
    public class PartCollection<T> : IEnumerable<T>
    {
        private readonly List<T> items = new List<T>();

        public T this[int index]
        {
            get { return items[index]; }
        }

        public int Add(T item)
        {
            items.Add(item);
            return items.Count - 1;
        }

        public IEnumerator<T> GetEnumerator()
        {
            return items.GetEnumerator();
        }

        IEnumerator IEnumerable.GetEnumerator()
        {
            return items.GetEnumerator();
        }
    }

    public static class Utils
    {
        private const string NameInvalid = ".,;'`:/\\*|?\"&%$!+=()[]{}<>";
        private const string IdInvalid = ".,;'`:/\\*|?\"&%$!+=()[]{}<> \t";

        /// <summary>The name with every character that an object name may not hold replaced by '_'.</summary>
        public static string GetSyntacticallyValidName(string name, Type type)
        {
            return Replace(name, NameInvalid);
        }

        /// <summary>The name with every character that an object ID may not hold replaced by '_'.</summary>
        public static string GetSyntacticallyValidID(string name, Type type)
        {
            return Replace(name, IdInvalid);
        }

        private static string Replace(string name, string invalid)
        {
            StringBuilder result = new StringBuilder(name.Trim());
            for (int i = 0; i < result.Length; i++)
            {
                if (invalid.IndexOf(result[i]) >= 0 || char.IsControl(result[i])) result[i] = '_';
            }
            return result.ToString();
        }
    }

    public static class OleDbTypeConverter
    {
        /// <summary>The OLE DB type that Analysis Services binds a column of this .NET type as.</summary>
        public static OleDbType GetRestrictedOleDbType(Type type)
        {
            switch (Type.GetTypeCode(type))
            {
                case TypeCode.Boolean: return OleDbType.Boolean;
                case TypeCode.Byte: return OleDbType.UnsignedTinyInt;
                case TypeCode.SByte: return OleDbType.TinyInt;
                case TypeCode.Int16: return OleDbType.SmallInt;
                case TypeCode.UInt16: return OleDbType.UnsignedSmallInt;
                case TypeCode.Int32: return OleDbType.Integer;
                case TypeCode.UInt32: return OleDbType.UnsignedInt;
                case TypeCode.Int64: return OleDbType.BigInt;
                case TypeCode.UInt64: return OleDbType.UnsignedBigInt;
                case TypeCode.Single: return OleDbType.Single;
                case TypeCode.Double: return OleDbType.Double;
                case TypeCode.Decimal: return OleDbType.Currency;
                case TypeCode.DateTime: return OleDbType.Date;
                case TypeCode.String:
                case TypeCode.Char: return OleDbType.WChar;
            }
            if (type == typeof(Guid)) return OleDbType.Guid;
            if (type == typeof(byte[])) return OleDbType.Binary;
            return OleDbType.Variant;
        }
    }

    /// <summary>A connection to an Analysis Services server; none runs here, so it refuses.</summary>
    public class Server
    {
        public bool Connected { get; private set; }

        public void Connect(string connectionString)
        {
            throw new InvalidOperationException("No Analysis Services server can be reached: " + connectionString);
        }

        public void Disconnect()
        {
            Connected = false;
        }
    }
}
