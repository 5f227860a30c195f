/*
 * Represents one stored configuration instance: its id, guid, owner, class, owning member and row
 * timestamp. Instances are built only by fillListFromReader from query rows. Their attributes are
 * either read from the same row or fetched later through getAttributes and cached. The other
 * methods write the instance as XML, test its class ancestry, and resolve owners or id lists
 * through an ICfgContext.
 */
using System;
using System.Collections;
using System.IO;
using System.Data.SqlClient;
using System.Xml;
using Belronor.WiFiOwl.Utils;
using Belronor.WiFiOwl.Model;
using Belronor.WiFiOwl.DbApi;

namespace Belronor.WiFiOwl.Config {

public class Instance {
    /// <summary>
    /// OwnerId value of a root instance, meaning one whose row had a NULL ownerId.
    /// </summary>
    public const int NO_OWNER = -1;

    public class XS {
        public const string   id_a = "id";
        public const string   guid_a = "guid";
        public const string   timestamp_a = "timestamp";
        public const string   class_a = "class";
        public const string   element = "instance";
    }

    internal Guid           m_guid;
    internal int            m_id;
    internal int            m_ownerId = NO_OWNER;
    internal string         m_timestamp;
    internal ModelClass     m_class;
    ModelMember             m_member;
    internal Attributes     m_attrs = null;


    private Instance() {}

    internal static Instance[] fillListFromReader(IModelContext ctx, SqlDataReader reader, bool fillAttrs) {

        // The reader must supply all of these columns; rowversion holds the row's timestamp.
        int ownerIdOrdinal = reader.GetOrdinal("ownerId");
        int memberIdOrdinal = reader.GetOrdinal("memberId");
        int classIdOrdinal = reader.GetOrdinal("classId");
        int guidOrdinal = reader.GetOrdinal("guid");
        int idOrdinal = reader.GetOrdinal("id");
        int timestampOrdinal = reader.GetOrdinal("rowversion");

        ArrayList arrListInst = new ArrayList();
        while (reader.Read()) {
            Instance inst = new Instance();

            // A NULL ownerId marks a root: m_ownerId keeps NO_OWNER and the member becomes the
            // model's root object. memberId is read only for owned rows.
            if (!reader.IsDBNull(ownerIdOrdinal)) {
                inst.m_ownerId = reader.GetInt32(ownerIdOrdinal);
                inst.m_member = ctx.DbModel.getMemberById(reader.GetInt32(memberIdOrdinal));
            }
            else
                inst.m_member = ctx.Model.RootObject;

            inst.m_class = ctx.DbModel.getClassById(reader.GetInt32(classIdOrdinal));

            inst.m_guid = reader.GetGuid(guidOrdinal);
            inst.m_id = reader.GetInt32(idOrdinal);
            inst.m_timestamp = Str.timestamp2string(reader.GetSqlBinary(timestampOrdinal));

            // Attributes are read from the reader's current row, so the query must include their
            // columns; otherwise m_attrs stays null until getAttributes loads it.
            if (fillAttrs)
                inst.m_attrs = new Attributes(inst.Class, reader);

            arrListInst.Add(inst);
        }
        Instance[] result = new Instance[arrListInst.Count];
        arrListInst.CopyTo(result);
        return result;
    }


    public bool IsRoot { get { return OwnerId == NO_OWNER; } }
    public Guid Guid { get { return m_guid; } }
    public int Id { get { return m_id; } }
    public int OwnerId { get { return m_ownerId; } }
    public ModelClass Class { get { return m_class; } }
    public ModelMember Member { get { return m_member; } }
    public string Timestamp { get { return m_timestamp; } }

    internal void serializeToXml(XmlWriter writer) {
        startWriteToXml(writer);
        endWriteToXml(writer);
    }

    /// <summary>
    /// Writes only the opening tag and its attributes, leaving the element open so a caller can add
    /// child content before endWriteToXml.
    /// </summary>
    internal void startWriteToXml(XmlWriter writer) {
        writer.WriteStartElement(XS.element);

        writer.WriteAttributeString(XS.id_a, m_id.ToString());
        writer.WriteAttributeString(XS.class_a, m_class.Name);
        writer.WriteAttributeString(XS.guid_a, m_guid.ToString());
        if (Class.HasTimestamp)
            writer.WriteAttributeString(XS.timestamp_a, m_timestamp);
    }
    internal void endWriteToXml(XmlWriter writer) {
        writer.WriteEndElement();
    }

    /// <summary>
    /// Produces an &lt;instances&gt; root holding one empty &lt;instance&gt; element for this
    /// object.
    /// </summary>
    internal XmlDocument buildXmlDocument() {
        MemoryStream stream = new MemoryStream();
        XmlTextWriter writer = new XmlTextWriter(stream, null);
        writer.WriteStartElement("instances");
            serializeToXml(writer);
            writer.WriteEndElement();
            // The flush pushes buffered output into the stream, and resetting the position lets
            // Load read it from the start.
            writer.Flush();

            stream.Position = 0;
            XmlDocument dom = new XmlDocument();
            dom.Load(stream);
            writer.Close();
        return dom;
    }


    public Instance getOwner(ICfgContext ctx) {
        return ctx.Cfg.getInstance(ctx, OwnerId);
    }

    /// <summary>
    /// Returns true when this instance's class or any of its base classes has the same name as
    /// _class; it compares names, not references.
    /// </summary>
    public bool castTo(ModelClass _class) {
        for (ModelClass cls = this.Class; cls != null; cls = cls.BaseClass) {
            if (cls.Name == _class.Name) return true;
        }
        return false;
    }

    public override string ToString() {
        return string.Format("'id:{0},oid:{1},member:{2},class:{3}'", Id, OwnerId, Member, Class);
    }

    public static ArrayList ids2instances(ICfgContext ctx, IEnumerable coll) {

        ArrayList arr = new ArrayList();

        // Each element is unboxed as int, and ids that resolve to no instance are dropped, so the
        // result can be shorter than the input.
        foreach (int iid in coll) {
            Instance inst = ctx.Cfg.getInstance(ctx, iid);
            if (inst != null)
                arr.Add(inst);
        }

        return arr;
    }

    public Attributes getAttributes(ICfgContext ctx) {
        // Loaded once, then the cached object is returned on every later call.
        if (m_attrs == null)
            m_attrs = ctx.Cfg.getAttributes(ctx, this);
        return m_attrs;
    }

}

}
