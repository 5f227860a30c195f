/*
 * Maps the in-memory model's classes and members to the ids and table names stored for them in the
 * database. The constructor calls init, which reads every class row for the model's id together
 * with its attribute and member rows and fills lookup tables in both directions. It then gives
 * collection attributes that have no row of their own the id of their nearest base member. The
 * getters only read these tables: the ById lookups return null for an unknown id, while the other
 * getters fail when unboxing a missing entry.
 */
using System.Collections;
using Belronor.WiFiOwl.Model;
using Belronor.WiFiOwl.DbApi;
using Belronor.WiFiOwl.Utils;
using Belronor.WiFiOwl.CommonTools;

namespace Belronor.WiFiOwl.Config {

public class DbModel {
    int                 m_modelId;
    ModelProduct        m_model;
    /// <summary>
    /// Database id, main table and role table of one class, stored boxed in m_htClassInfos and
    /// keyed by ModelClass.
    /// </summary>
    struct DbClassInfo {
        public int      id;
        public string   table;
        public string   roleTable;
    }
    /// <summary>
    /// Id to member for members that are neither association nor composition; log counts these as
    /// measurements.
    /// </summary>
    Hashtable           m_htId2Attr = new Hashtable();
    Hashtable           m_htId2Member = new Hashtable();
    /// <summary>
    /// Member to id for every matched member, plus overriding collection attributes that borrow a
    /// base member's id.
    /// </summary>
    Hashtable           m_htMember2Id = new Hashtable();

    Hashtable           m_htClassInfos = new Hashtable();
    Hashtable           m_htId2Class = new Hashtable();

    public int ModelId { get { return m_modelId; } }
    private ModelProduct Model { get { return m_model; } }

    public DbModel(ModelProduct model, Database db) {
        m_model = model;
        init(db);
    }

    public int getClassId(ModelClass cls) { return ((DbClassInfo)m_htClassInfos[cls]).id; }
    public int getClassId(string className) { return ((DbClassInfo)m_htClassInfos[Model.ModelClasses[className]]).id; }
    public string getClassTable(ModelClass cls) { return ((DbClassInfo)m_htClassInfos[cls]).table; }
    public string getClassTable(string className) { return ((DbClassInfo)m_htClassInfos[Model.ModelClasses[className]]).table; }
    public string getClassRoleTable(ModelClass cls) { return ((DbClassInfo)m_htClassInfos[cls]).roleTable; }
    public string getClassRoleTable(string className) { 
        return ((DbClassInfo)m_htClassInfos[Model.ModelClasses[className]]).roleTable; 
    }
    public ModelClass getClassById(int id) { 
        return m_htId2Class[id] as ModelClass; 
    }
    public int getMemberId(ModelMember member) { return (int)m_htMember2Id[member]; }
    public int getMemberId(string className, string memberName) { return (int)m_htMember2Id[Model.ModelClasses[className].AllMembersEx[memberName]]; }
    /// <summary>
    /// Only collection attributes have their own table, named by prefixing the member's table
    /// suffix with drwifi_, so suffix x gives drwifi_x; any other member gives null.
    /// </summary>
    public string getMemberTable(ModelMember member) {
        if (!member.isCollAttribute()) return null;
        return "drwifi_" + member.getTableSuffix();
    }
    public ModelMember getMemberById(int id) {
        return m_htId2Member[id] as ModelMember;
    }
    public ModelMember getAttributeById(int id) {
        return m_htId2Attr[id] as ModelMember;
    }

    //собирает информацию о классах/атрибутах из БД
    internal void init(Database Db) {
        Log.writeStart(LogLevel.L3, "Creation of dbModel object for model '{0}'", Model.ModelVersion);
        // Clearing first lets init run again and rebuild the maps without Add failing on keys from
        // the previous run.
        m_htId2Attr.Clear();
        m_htId2Member.Clear();
        m_htMember2Id.Clear();

        m_htClassInfos.Clear();
        m_htId2Class.Clear();

        m_modelId = Db.getModelId(Model, false);

        // Each half pairs the model's classes with rows from one member table. The LEFT JOIN keeps
        // a class with no members as one row with a null memberName, and UNION drops rows that
        // repeat across the halves. Rows come ordered from the deepest inheritance level upward.
        const string QUERY = @"
                SELECT c.tableName, c.roleTableName, c.inheritanceLevel, c.name AS className,
                       c.id AS classId, m.[name] AS memberName,m.id AS memberId
                    FROM [drwifi_class] c LEFT JOIN [drwifi_attribute] m ON m.ownerClassId=c.id
                    WHERE c.modelId=@0
                UNION
                SELECT c.tableName, c.roleTableName, c.inheritanceLevel, c.name AS className,
                       c.id AS classId, m.[name] AS memberName,m.id AS memberId
                    FROM [drwifi_class] c LEFT JOIN [drwifi_member] m ON m.ownerClassId=c.id
                    WHERE c.modelId=@0
                ORDER BY c.inheritanceLevel DESC
                ";

        using (System.Data.SqlClient.SqlDataReader reader = Db.executeReader(QUERY, ModelId)) {

            int classNameOrdinal = reader.GetOrdinal("className");
            int classIdOrdinal = reader.GetOrdinal("classId");
            int memberNameOrdinal = reader.GetOrdinal("memberName");
            int memberIdOrdinal = reader.GetOrdinal("memberId");
            int tableOrdinal = reader.GetOrdinal("tableName");
            int roleTableOrdinal = reader.GetOrdinal("roleTableName");

            while (reader.Read()) {
                string className = reader.GetString(classNameOrdinal);
                ModelClass @class = Model.ModelClasses[className];
                // Classes stored in the database but absent from this model are skipped along with
                // all their rows.
                if (@class == null) continue;

                // A class repeats on each of its member rows, so only its first row records the
                // class info.
                if (!m_htClassInfos.ContainsKey(@class)) {
                    DbClassInfo nfo = new DbClassInfo();
                    nfo.id = reader.GetInt32(classIdOrdinal);
                    nfo.table = reader.GetString(tableOrdinal);
                    // A NULL role table name falls back to the class's main table.
                    nfo.roleTable = reader.IsDBNull(roleTableOrdinal) ? nfo.table : reader.GetString(roleTableOrdinal);

                    m_htClassInfos.Add(@class, nfo);
                    m_htId2Class.Add(nfo.id, @class);
                }
                if (!reader.IsDBNull(memberNameOrdinal)) {
                    string memberName = reader.GetString(memberNameOrdinal);
                    ModelMember member = @class.AllMembersEx[memberName];
                    if (member != null) {
                        int memberId = reader.GetInt32(memberIdOrdinal);
                        // Hashtable.Add throws on a repeated key, so each model member may match
                        // only one row.
                        m_htMember2Id.Add(member, memberId);
                        if (member.MemberType == Type.association || member.MemberType == Type.composition)
                            m_htId2Member.Add(memberId, member);
                        else {
                            m_htId2Attr.Add(memberId, member);
                        }
                    }
                }
            }
        }

        //calc mmeberIds for override member instances 
        foreach (ModelClass @class in Model.ModelClasses)
            foreach (ModelMember member in @class.AllMembersEx) {
                // Handles only collection attributes that have no id of their own. It walks up the
                // Base chain and reuses the id of the first ancestor member that has one. If none
                // has an id, the member stays unmapped and getMemberId fails for it.
                if (member.isCollAttribute() && !m_htMember2Id.ContainsKey(member)) {
                    for (ModelMember theBase = member.Base; theBase != null; theBase = theBase.Base) {
                        if (m_htMember2Id.ContainsKey(theBase)) {
                            int baseId = (int)m_htMember2Id[theBase];
                            m_htMember2Id.Add(member, baseId);
                            break;
                        }
                    }
                }
            }

        Log.writeOk(LogLevel.L3, "Creation of dbModel object for model '{0}'", Model.ModelVersion);

    }

    internal void log() {
        Log.write(LogLevel.L3, "DbModel contains:\n\tclasses - {0}\n\tmembers - {1}\n\tmeasurements - {2}", 
            m_htId2Class.Count, m_htId2Member.Count, m_htId2Attr.Count);
    }

}

}
