// Stand-in for Castle ActiveRecord, which no package registry serves. It holds only what the
// portal model calls: the mapping attributes, the static finders and writers of ActiveRecordBase,
// ActiveRecordBaseQuery and ActiveRecordStarter.Initialize. The work is done by NHibernate: the
// mapping XML is generated from the attributes, and each call runs in a session of its own.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Data;
using System.Linq;
using System.Reflection;
using System.Text;
using NHibernate;
using NHibernate.Cfg;
using NHibernate.Criterion;

namespace Castle.ActiveRecord
{
    public enum PrimaryKeyType
    {
        Assigned
    }

    [AttributeUsage(AttributeTargets.Class)]
    public class ActiveRecordAttribute : Attribute
    {
        private string _table;

        public ActiveRecordAttribute(string table)
        {
            _table = table;
        }

        public string Table
        {
            get { return _table; }
        }
    }

    [AttributeUsage(AttributeTargets.Property)]
    public class PrimaryKeyAttribute : Attribute
    {
        /// <summary>
        /// Only assigned keys are mapped.
        /// </summary>
        public PrimaryKeyAttribute(PrimaryKeyType generator)
        {
        }
    }

    [AttributeUsage(AttributeTargets.Property)]
    public class PropertyAttribute : Attribute
    {
    }

    [AttributeUsage(AttributeTargets.Property)]
    public class HasAndBelongsToManyAttribute : Attribute
    {
        private Type _mapType;

        public HasAndBelongsToManyAttribute(Type mapType)
        {
            _mapType = mapType;
        }

        public Type MapType
        {
            get { return _mapType; }
        }

        public string Table { get; set; }
        public string ColumnKey { get; set; }
        public string ColumnRef { get; set; }

        /// <summary>
        /// The other side of the relation writes the join rows.
        /// </summary>
        public bool Inverse { get; set; }
    }

    /// <summary>
    /// Builds the session factory that every ActiveRecordBase call uses.
    /// </summary>
    public static class ActiveRecordStarter
    {
        internal static ISessionFactory SessionFactory;

        public static void Initialize(string connectionString, params Type[] types)
        {
            Configuration cfg = new Configuration();
            cfg.SetProperty(NHibernate.Cfg.Environment.Dialect, typeof(NHibernate.Dialect.MsSql2008Dialect).AssemblyQualifiedName);
            cfg.SetProperty(NHibernate.Cfg.Environment.ConnectionDriver, typeof(NHibernate.Driver.SqlClientDriver).AssemblyQualifiedName);
            cfg.SetProperty(NHibernate.Cfg.Environment.ConnectionString, connectionString);
            cfg.SetProperty(NHibernate.Cfg.Environment.Hbm2ddlKeyWords, "none");
            foreach (Type type in types)
                cfg.AddXml(Mapping(type));
            SessionFactory = cfg.BuildSessionFactory();
        }

        /// <summary>
        /// One class element: the assigned id, a property per [Property] and a non-lazy bag with a
        /// many-to-many per [HasAndBelongsToMany].
        /// </summary>
        private static string Mapping(Type type)
        {
            ActiveRecordAttribute record = (ActiveRecordAttribute) Attribute.GetCustomAttribute(type, typeof(ActiveRecordAttribute));
            StringBuilder xml = new StringBuilder();
            xml.AppendFormat("<hibernate-mapping xmlns=\"urn:nhibernate-mapping-2.2\"><class name=\"{0}\" table=\"{1}\" lazy=\"false\">", type.AssemblyQualifiedName, record.Table);
            foreach (PropertyInfo property in type.GetProperties())
            {
                if (Attribute.IsDefined(property, typeof(PrimaryKeyAttribute)))
                    xml.AppendFormat("<id name=\"{0}\" column=\"{0}\"><generator class=\"assigned\"/></id>", property.Name);
            }
            foreach (PropertyInfo property in type.GetProperties())
            {
                if (Attribute.IsDefined(property, typeof(PropertyAttribute)))
                {
                    // A byte[] goes as a blob, so content past 8000 bytes is not cut off.
                    string blob = property.PropertyType == typeof(byte[]) ? " type=\"BinaryBlob\"" : "";
                    xml.AppendFormat("<property name=\"{0}\" column=\"{0}\"{1}/>", property.Name, blob);
                }
                HasAndBelongsToManyAttribute many = (HasAndBelongsToManyAttribute) Attribute.GetCustomAttribute(property, typeof(HasAndBelongsToManyAttribute));
                if (many != null)
                    xml.AppendFormat("<bag name=\"{0}\" table=\"{1}\" lazy=\"false\" inverse=\"{5}\"><key column=\"{2}\"/><many-to-many class=\"{3}\" column=\"{4}\"/></bag>",
                        property.Name, many.Table, many.ColumnKey, many.MapType.AssemblyQualifiedName, many.ColumnRef, many.Inverse ? "true" : "false");
            }
            xml.Append("</class></hibernate-mapping>");
            return xml.ToString();
        }
    }

    /// <summary>
    /// A query that runs on the session that ExecuteQuery opens for it.
    /// </summary>
    public abstract class ActiveRecordBaseQuery
    {
        protected ActiveRecordBaseQuery(Type targetType)
        {
        }

        public abstract object Execute(ISession session);
    }

    public abstract class ActiveRecordBase
    {
        private static ISession OpenSession()
        {
            if (ActiveRecordStarter.SessionFactory == null)
                throw new InvalidOperationException("ActiveRecordStarter.Initialize has not been called");
            return ActiveRecordStarter.SessionFactory.OpenSession();
        }

        private static Array ToArray(Type type, IList list)
        {
            Array array = Array.CreateInstance(type, list.Count);
            list.CopyTo(array, 0);
            return array;
        }

        private static ICriteria Criteria(ISession session, Type type, ICriterion[] criteria)
        {
            ICriteria query = session.CreateCriteria(type);
            foreach (ICriterion criterion in criteria)
                query.Add(criterion);
            return query;
        }

        public static Array FindAll(Type type)
        {
            return FindAll(type, new Order[0]);
        }

        public static Array FindAll(Type type, params ICriterion[] criteria)
        {
            return FindAll(type, new Order[0], criteria);
        }

        public static Array FindAll(Type type, Order[] orders, params ICriterion[] criteria)
        {
            using (ISession session = OpenSession())
            {
                ICriteria query = Criteria(session, type, criteria);
                foreach (Order order in orders)
                    query.AddOrder(order);
                return ToArray(type, query.List());
            }
        }

        /// <summary>
        /// Throws ObjectNotFoundException when no row has the key.
        /// </summary>
        public static object FindByPrimaryKey(Type type, object id)
        {
            using (ISession session = OpenSession())
            {
                object record = session.Get(type, id);
                if (record == null)
                    throw new ObjectNotFoundException(id, type);
                return record;
            }
        }

        /// <summary>
        /// Null when nothing matches; NonUniqueResultException when more than one record does.
        /// </summary>
        public static object FindOne(Type type, params ICriterion[] criteria)
        {
            using (ISession session = OpenSession())
            {
                return Criteria(session, type, criteria).UniqueResult();
            }
        }

        /// <summary>
        /// A many-to-many list is mapped as a bag of object, so a list of another kind, such as an
        /// ArrayList, is copied into a List&lt;object&gt; before it is written.
        /// </summary>
        private static object WithObjectLists(object record)
        {
            foreach (PropertyInfo property in record.GetType().GetProperties())
            {
                IList list = property.GetValue(record, null) as IList;
                if (list != null && !(list is IList<object>) && Attribute.IsDefined(property, typeof(HasAndBelongsToManyAttribute)))
                    property.SetValue(record, list.Cast<object>().ToList(), null);
            }
            return record;
        }

        private static void Write(Action<ISession> write)
        {
            using (ISession session = OpenSession())
            {
                write(session);
                session.Flush();
            }
        }

        public static void Create(object record)
        {
            Write(session => session.Save(WithObjectLists(record)));
        }

        /// <summary>
        /// Inserts or updates: with an assigned key NHibernate asks the database whether the row
        /// is there.
        /// </summary>
        public static void Save(object record)
        {
            Write(session => session.SaveOrUpdate(WithObjectLists(record)));
        }

        public static void Update(object record)
        {
            Write(session => session.Update(WithObjectLists(record)));
        }

        public static void Delete(object record)
        {
            Write(session => session.Delete(record));
        }

        /// <summary>
        /// Deletes record by record through the session, so the join rows of the collections that
        /// they write go with them.
        /// </summary>
        public static void DeleteAll(Type type)
        {
            Write(session => session.Delete("from " + type.FullName));
        }

        /// <summary>
        /// Returns what the query returns. A data reader keeps its session open, since it reads on
        /// that session's connection.
        /// </summary>
        public static object ExecuteQuery(ActiveRecordBaseQuery query)
        {
            ISession session = OpenSession();
            object result = null;
            try
            {
                result = query.Execute(session);
                return result;
            }
            finally
            {
                if (!(result is IDataReader))
                    session.Dispose();
            }
        }
    }
}
