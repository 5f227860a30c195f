/*
 * Migrates the database contents of an older stored model to the current model and reports
 * progress and each found difference to a callback. execute drives the order: compare the old
 * classes, members and measurements with the new model, note new members, rewrite the metadata
 * rows, delete the obsolete ones, re-initialise the db model, then run version-specific data
 * fixes. The comparison phase only fills the hashtables and remove lists; the later phases read
 * them. The old rows' ids are kept, and the new model's own rows for the same items are repointed
 * or deleted.
 */
using System;
using System.Data;
using System.Collections;
using System.Configuration;
using Belronor.WiFiOwl.DbApi;
using Belronor.WiFiOwl.Utils;
using System.Globalization;
using System.Threading;
using Belronor.WiFiOwl.Config;
using Belronor.WiFiOwl.Model;
using Belronor.WiFiOwl.CommonTools;

namespace Belronor.WiFiOwl.Config.ModelMigration
{
    /// <summary>
    /// Holds the state of one migration run; the helpers that report to the callback need execute
    /// to have stored it first.
    /// </summary>
    internal class MigrationProcess
    {
        /// <summary>
        /// Set only when execute starts; onFindModelDiff, onSkipItem and setModelVersions
        /// dereference it, so they work only during execute.
        /// </summary>
        private IModelMigrationCallback m_callback;
        /// <summary>
        /// Id and version of the stored model being migrated; the id selects its class rows, and
        /// the version gates the pre-rename and the custom actions.
        /// </summary>
        private Belronor.WiFiOwl.DbApi.ModelInfo m_oldModelInfo;
        private readonly ICfgContext m_ctx;

        /// <summary>
        /// Maps each new-model ModelClass to an ArrayList of old class ids; the first id is the row
        /// that survives and takes the new class's identity.
        /// </summary>
        private Hashtable m_classesMigration = new Hashtable();
        /// <summary>
        /// Maps the topmost declaring ModelMember of a composite member to its old member ids,
        /// first id surviving, the rest repointed to it.
        /// </summary>
        private Hashtable m_membersMigration = new Hashtable();
        /// <summary>
        /// Same layout as the member map, for measurement (collection attribute) members.
        /// </summary>
        private Hashtable m_measMigration = new Hashtable();
        /// <summary>
        /// Old or new member ids whose drwifi_member rows are deleted at the end unless some
        /// migration list still holds them; kept free of duplicates.
        /// </summary>
        private ArrayList m_membersToRemove = new ArrayList();
        /// <summary>
        /// Measurement counterpart of the member remove list, applied to drwifi_attribute.
        /// </summary>
        private ArrayList m_measurementsToRemove = new ArrayList();
        /// <summary>
        /// Old attribute id to the old primitive type name, set only when the stored type differs
        /// from the new member's type, so that its data gets moved.
        /// </summary>
        private Hashtable m_oldTypesForMeas = new Hashtable();
        private ArrayList m_mcas = new ArrayList();

        private readonly Belronor.WiFiOwl.DbApi.Database m_db = null;

        public MigrationProcess(ICfgContext ctx, Belronor.WiFiOwl.DbApi.Database db, Belronor.WiFiOwl.DbApi.ModelInfo oldModel)
        {
            m_ctx = ctx;
            m_oldModelInfo = oldModel;
            m_db = db;
        }
        
        private void _lockDb() {
        }

        private void _unlockDb() {
        }

        /// <summary>
        /// Runs the whole migration under the invariant culture and reports progress 20, 25, 35,
        /// 55, 70, 85, 90 and 100; on any exception it logs and rethrows, and the finally block
        /// restores the thread's culture.
        /// </summary>
        public void execute(IModelMigrationCallback callback)
        {
            string stage1 = string.Format("Migrating {0} model from {1} to {2}", _Ctx.Model.ProductName, m_oldModelInfo.Version, _Ctx.Model.ModelVersion);
            int stage1msg = Belronor.WiFiOwl.CommonTools.Log.writeStartEx(LogLevel.ApplicationInformation, stage1);

            m_callback = callback;
            CultureInfo oldInfo = Thread.CurrentThread.CurrentCulture;
            try
            {
                // Invariant culture makes number and date formatting in the generated SQL and logs
                // independent of the host locale; the old culture is restored in finally.
                Thread.CurrentThread.CurrentCulture = CultureInfo.InvariantCulture;
                _lockDb();

                setModelVersions(m_oldModelInfo.Version, _Ctx.Model.ModelVersion);
                if (ConfigurationSettings.AppSettings["debug"] == "true") {
                    Log.write(LogLevel.ApplicationInformation, new ModelStatistics(_Db, m_oldModelInfo.Id).ToString());
                }
                // Comparison must come before _lookForNewMembersAndMeasurements, which reads the
                // filled migration maps to decide what is new.
                _lookForDifference();
                m_callback.progress(20);
                _lookForNewMembersAndMeasurements();
                m_callback.progress(25);

                // Metadata rewrite runs before removal, so that _removeAllObsolete sees the final
                // migration lists and spares any id that is still migrated.
                _migrateMetaData(callback);
                m_callback.progress(70);
                _removeAllObsolete();
                callback.progress(85);
                _Ctx.DbModel.log();
                // Re-initialises the db model from the rewritten metadata so that the custom
                // actions below use the migrated ids; the log calls around it record the state
                // before and after.
                _Ctx.DbModel.init(_Db);
                _Ctx.DbModel.log();
                callback.progress(90);

                // запуск кастомных action для апгрейда версии модели
                if (m_oldModelInfo.Version < new Version("1.12.10"))
                {
                    // Downgrades an AccessPoint to BasicAccessPoint only when SNMP is not enabled
                    // and it has no NetworkInterfaces children.
                    int msg = Log.writeStartEx(LogLevel.ApplicationInformation, "Execute AP->BasicAp custom action");
                    ModelClass apClass = _Ctx.Model.ModelClasses["AccessPoint"];
                    ModelClass bapClass = _Ctx.Model.ModelClasses["BasicAccessPoint"];
                    foreach (Instance inst in _Ctx.Cfg.selectInstances(_Ctx, null, null, apClass))
                    {
                        if (inst.Class == apClass /* пытаемся понизить только AP, планшеты и прочие Classов классу и подклассу не касаемся */ )
                        {
                            Attributes attr = _Ctx.Cfg.getAttributes(_Ctx, inst);
                            // getValue returns a string, so any value other than "1", including an
                            // unset one, counts as SNMP disabled.
                            if (attr.getValue("SnmpEnabled") != "1")
                            {
                                Instance[] nis = _Ctx.Cfg.selectInstances(_Ctx, inst, apClass.AllMembers["NetworkInterfaces"], null);
                                if (nis.Length == 0)
                                {
                                    _Ctx.Cfg.changeInstanceClass(_Ctx, inst, bapClass);
                                    Log.write(LogLevel.ApplicationInformation, "Instance '{0}' was downgraded to BasicAP", inst);
                                }
                            }
                        }
                    }
                    Log.writeOk(msg, LogLevel.ApplicationInformation, "Execute AP->BasicAp custom action");
                }

                // The octet conversion is delegated to the model methods entry point with a single
                // "type" key.
                if (m_oldModelInfo.Version < new Version("1.14")) {
                    Hashtable values = new Hashtable();
                    values["type"] = "migrateOctets";
                    _Ctx.ModelMethods.value(_Ctx, values);
                }

                // For each NetworkInterface with a non-empty AccessControlList, writes a per-entry
                // MAC mode list and swaps the list-level mode between "2" and "3".
                if (m_oldModelInfo.Version < new Version("1.14.2"))
                {
                    int msg = Log.writeStartEx(LogLevel.ApplicationInformation, "Execute AccessControlListMACMode custom action");
                    ModelClass niClass = _Ctx.Model.ModelClasses["NetworkInterface"];
                    foreach (Instance inst in _Ctx.Cfg.selectInstances(_Ctx, null, null, niClass))
                    {
                        Attributes attr = inst.getAttributes(_Ctx);
                        if (attr["AccessControlList"] != null && attr["AccessControlList"].Values != null
                            && attr["AccessControlList"].Values.Count > 0) {
                            string mode = attr.getValue("AccessControlListMode");
                            // An empty mode defaults to "2". Example: 3 ACL entries and no mode
                            // give MACMode ["2","2","2"] and AccessControlListMode "3"; mode "3"
                            // gives ["3","3","3"] and "2"; any other mode is kept for both.
                            if (Str.isEmpty(mode))
                                mode = "2";
                            // One mode value per ACL entry, so the new list has the same length as
                            // AccessControlList.
                            ArrayList newValues = new ArrayList();
                            for (int i=0; i<attr["AccessControlList"].Values.Count; i++) {
                                newValues.Add(mode);
                            }
                            Attributes changedAttrs = new Attributes(inst.Class);
                            changedAttrs.Add(new Attribute(changedAttrs.Class.AllMembers["AccessControlListMACMode"], newValues));
                            // The swap happens after the per-entry list was filled with the
                            // unswapped value, so only AccessControlListMode gets the swapped one,
                            // and the log reports that swapped value.
                            if (mode == "2")
                                mode = "3";
                            else if (mode == "3")
                                mode = "2";
                            changedAttrs.Add(new Attribute(changedAttrs.Class.AllMembers["AccessControlListMode"], mode));
                            bool isDifferent;
                            // Only the two changed attributes are passed; isDifferent is not used.
                            _Ctx.Cfg.updateAttributes(_Ctx, inst, changedAttrs, out isDifferent);
                            Log.write(LogLevel.ApplicationInformation, "Set to '{0}' for {1}", mode, attr.DisplayAs);
                        }
                    }
                    Log.writeOk(msg, LogLevel.ApplicationInformation, "Execute AccessControlListMACMode custom action");
                }

                if (ConfigurationSettings.AppSettings["debug"] == "true") {
                    Log.write(LogLevel.ApplicationInformation, new ModelStatistics(_Db, _Ctx.DbModel.ModelId).ToString());
                }

                Log.writeOk(stage1msg, LogLevel.ApplicationInformation, stage1);
                callback.progress(100);
            }
            catch (Exception x)
            {
                Log.writeException(LogLevel.ApplicationInformation, x);
                Log.writeFailed(LogLevel.ApplicationInformation, stage1);
                throw;
            }
            finally
            {
                Log.writeStart(LogLevel.ApplicationInformation, "Final cleanup");
                _unlockDb();
                Thread.CurrentThread.CurrentCulture = oldInfo;
                Log.writeOk(LogLevel.ApplicationInformation, "Final cleanup");
            }
        }

        /// <summary>
        /// Walks the old model's class rows, maps each to a new class by pre-rename, exact name or
        /// post-rename, and compares the matched ones; unmatched classes are only reported as
        /// obsolete.
        /// </summary>
        private void _lookForDifference() {
            int msg = Log.writeStartEx(LogLevel.ApplicationInformation, "Look for differences in model and remove obsolete data");

            // Ordered by inheritanceLevel so base classes are compared, and their rows migrated,
            // before their subclasses.
            DataTable classes = _Db.executeIntoDataTable("SELECT * FROM [drwifi_class] where modelId=@0 ORDER BY [inheritanceLevel]", 
                m_oldModelInfo.Id);
            foreach (DataRow dataClass in classes.Rows) {
                string name = dataClass["name"] as string;
                ModelClass modelClass = null;
                // The pre-rename wins even when the old name still exists in the new model; if its
                // target class is missing, the class is reported obsolete with no fallback to the
                // exact name.
                string newName = getClassRenamePre(name);
                if (newName != null) {
                    modelClass = _Ctx.Model.ModelClasses[newName];
                    if (modelClass != null) {
                        onFindModelDiff("Class '{0}' is renamed to '{1}'", name, newName);
                    }
                }
                else {
                    // Exact name first; the post-rename table is consulted only when the name no
                    // longer exists, e.g. "SnmpAccessPoint" resolves to "AccessPoint".
                    modelClass = _Ctx.Model.ModelClasses[name];
                    if (modelClass == null) {
                        newName = getClassRename(name);
                        if (newName != null) {
                            modelClass = _Ctx.Model.ModelClasses[newName];
                            if (modelClass != null) {
                                onFindModelDiff("Class '{0}' is renamed to '{1}'", name, newName);
                            }
                        }
                    }
                }
                if (modelClass != null)
                    _lookForDifferenceForClass(Convert.ToInt32(dataClass["id"]), dataClass["name"].ToString(), dataClass["tableName"].ToString(), modelClass);
                else
                    onFindModelDiff("Class '{0}' is obsolete", name);
            }
            classes.Dispose();

            Log.writeOk(msg, LogLevel.ApplicationInformation, "Look for differences in model and remove obsolete data");
        }

        /// <summary>
        /// Records the old class id against the new class, then compares its configuration columns,
        /// composite members and measurements in that order.
        /// </summary>
        private void _lookForDifferenceForClass(int classId, string className, string tableName, ModelClass newClass) {
            Log.writeStart(LogLevel.ApplicationDebug, "Looking for differences for class '{0}'", className);

            _addClassMigration(newClass, classId);

            _lookForDifferenceForCfgAttributes(classId, className, tableName, newClass);
            _lookForDifferenceForCompositeMembers(classId, className, newClass);
            _lookForDifferenceForMeasurements(classId, className, newClass);

            Log.writeOk(LogLevel.ApplicationDebug, "Looking for differences for class '{0}'", className);
        }

        /// <summary>
        /// For each old composite member of the class, either deletes its data (member missing or
        /// now primitive) or records it for migration.
        /// </summary>
        private void _lookForDifferenceForCompositeMembers(int classId, string className, ModelClass newClass) {
            DataTable members = _Db.executeIntoDataTable("SELECT * FROM [drwifi_member] WHERE [ownerClassId]=@0", classId);
            foreach (DataRow memberInfo in members.Rows) {
                string memberName = memberInfo["name"].ToString();
                // Looked up by name through AllMembersEx, so a member now declared in a superclass
                // still matches.
                ModelMember newMember = newClass.AllMembersEx[memberName];

                bool isObsolete = false;

                if (newMember != null) {
                    if (!Belronor.WiFiOwl.Utils.Model.isComposite(newMember)) {
                        onFindModelDiff("Member '{0}.{1}' is primitive now and will be ignored", className, memberName);
                        isObsolete = true;
                    }
                }
                else {
                    onFindModelDiff("Member '{0}.{1}' is obsolete", className, memberName);
                    isObsolete = true;
                }

                int memberId = Convert.ToInt32(memberInfo["id"]);
                if (isObsolete) {
                    // Instance data is removed now, but the metadata row is only queued; it is
                    // deleted later if no migration list holds its id.
                    _removeObsoleteCompositeMembers(memberId, classId);
                }
                else {
                    _addMemberMigration(newClass, newMember, memberId);
                }
            }
            members.Dispose();
        }

        /// <summary>
        /// For each old measurement, checks that the new member is still a collection attribute and
        /// that stored data can convert to its type; otherwise its data is deleted.
        /// </summary>
        private void _lookForDifferenceForMeasurements(int classId, string className, ModelClass newClass) {
            DataTable measurements = _Db.executeIntoDataTable("SELECT * FROM [drwifi_attribute] WHERE [ownerClassId]=@0", classId);
            foreach (DataRow measurementInfo in measurements.Rows) {
                string measName = measurementInfo["name"].ToString();
                ModelMember newMember = newClass.AllMembersEx[measName];

                bool isObsolete = false;
                string oldType = null;

                if (newMember != null) {
                    if (!Belronor.WiFiOwl.Utils.Model.isCollAttribute(newMember)) {
                        onFindModelDiff("Member '{0}.{1}' is not measurements now and will be ignored", className, measName);
                        isObsolete = true;
                    }
                    else {
                        // The old type is not stored in metadata, so it is found by probing each
                        // primitive-type table for any row with this attribute id; the first table
                        // with a row wins.
                        foreach (string t in Belronor.WiFiOwl.Utils.Model.PrimitiveTypes) {
                            IDataReader reader = _Db.executeReader(string.Format("select top 1 [attributeId] from [{0}] where attributeId=@0", Belronor.WiFiOwl.Utils.Model.getTableForPrimitiveType(t)),
                                Convert.ToInt32(measurementInfo["id"]));
                            try {
                                if (reader.Read()) {
                                    oldType = t;
                                    break;
                                }
                            }
                            finally {
                                if (reader != null)
                                    reader.Dispose();
                            }
                        }
                        // With no stored data, oldType stays null, no type check is made and the
                        // measurement is migrated as is.
                        if (oldType != null) {
                            if (oldType != Belronor.WiFiOwl.Utils.Model.baseType2string(newMember)) {
                                if (_isConversionPossible(oldType, Belronor.WiFiOwl.Utils.Model.baseType2string(newMember)))
                                    onFindModelDiff("Member's '{0}.{1}' type is changed from {2} to {3}. Conversion is possible.", className, measName, oldType, Belronor.WiFiOwl.Utils.Model.baseType2string(newMember));
                                else {
                                    onFindModelDiff("Member's '{0}.{1}' type is changed. Conversion is impossible and data will be lost", className, measName);
                                    isObsolete = true;
                                }
                            }
                        }
                    }
                }
                else {
                    onFindModelDiff("Member '{0}.{1}' is obsolete", className, measName);
                    isObsolete = true;
                }

                int measurementId = Convert.ToInt32(measurementInfo["id"]);
                if (isObsolete) {
                    _removeObsoleteMeasurements(measurementId, classId);
                }
                else {
                    _addMeasMigration(newClass, newMember, measurementId, oldType);
                }
            }
            measurements.Dispose();
        }

        /// <summary>
        /// Copies configuration attribute values from the old class table into the new per-class
        /// role tables, column by column, for columns that still exist, are still cfg attributes
        /// and have a convertible type.
        /// </summary>
        private void _lookForDifferenceForCfgAttributes(int classId, string className, string tableName, ModelClass newClass) {
            IList newCfgAttributes = new ArrayList();
            // Only the schema matters here; TOP 1 keeps the read small while still yielding the
            // column types.
            DataTable oldAttributes = _Db.executeIntoDataTable("SELECT TOP 1 * FROM [" + tableName + "]");
            foreach (DataColumn col in oldAttributes.Columns) {

                switch (col.ColumnName) {
                    // Bookkeeping columns are not model members and are not compared.
                    case "rowversion":
                    case "instanceId":
                        continue;
                }

                ModelMember newMember = newClass.AllMembersEx[col.ColumnName];
                if (newMember == null) {
                    onFindModelDiff("Member '{0}.{1}' is obsolete", className, col.ColumnName);
                    continue;
                }
                if (!Belronor.WiFiOwl.Utils.Model.isCfgAttribute(newMember)) {
                    onFindModelDiff("Member '{0}.{1}' is not cfg attribute now and will be ignored", className, col.ColumnName);
                    continue;
                }
                // Column's .NET type is mapped to a model type name so it compares with the new
                // member's base type.
                string oldType = Belronor.WiFiOwl.Utils.Types.type2string(col.DataType);
                if (Belronor.WiFiOwl.Utils.Model.baseType2string(newMember) != oldType) {
                    if (_isConversionPossible(oldType, Belronor.WiFiOwl.Utils.Model.baseType2string(newMember)))
                        onFindModelDiff("Member's '{0}.{1}' type is changed from {2} to {3}. Conversion is possible.", className, col.ColumnName, oldType, Belronor.WiFiOwl.Utils.Model.baseType2string(newMember));
                    else {
                        onFindModelDiff("Member's '{0}.{1}' type is changed. Conversion is impossible and data will be lost", className, col.ColumnName);
                        continue;
                    }
                }
                newCfgAttributes.Add(col.ColumnName);
            }
            oldAttributes.Dispose();

            // Base classes are collected, reversed and the class itself appended, so every role
            // table in the hierarchy is filled from the same old table.
            ArrayList hierarchy = new ArrayList();
            Belronor.WiFiOwl.Utils.Model.getAllBase(newClass, hierarchy);
            hierarchy.Reverse();
            hierarchy.Add(newClass);
            foreach (ModelClass cls in hierarchy) {
                string clsTable = _Ctx.DbModel.getClassRoleTable(cls);
                // Creates a row for every old instance missing from the role table, so the update
                // below has a target row for each instance.
                string insertLostRowQuery = string.Format(@"insert into [{0}]([instanceId])
                    select [instanceId] from [{1}] where instanceId NOT in (select instanceId from [{0}])", clsTable, tableName);
                _Db.executeNonQuery(0, insertLostRowQuery);
                ArrayList membersToMigrate = new ArrayList();
                foreach (ModelMember member in cls.ClassMembers) {
                    // Only members declared at this level (Base null) are copied here, so each
                    // column is written once, into the table of its declaring class.
                    if (Belronor.WiFiOwl.Utils.Model.isCfgAttribute(member) && member.Base == null &&
                            newCfgAttributes.Contains(member.Name)) {
                        membersToMigrate.Add(string.Format("[{0}]=old.[{0}]", member.Name));
                    }
                }
                if (membersToMigrate.Count > 0) {
                    // Example: members A and B give "update [T] set [A]=old.[A],[B]=old.[B] from
                    // [T] [new], [Old] old where [new].instanceId=old.instanceId".
                    string updateQuery = string.Format("update [{0}] set {2} from [{0}] [new], [{1}] old where [new].instanceId=old.instanceId",
                        clsTable, tableName, Str.concat(membersToMigrate, ","));
                    _Db.executeNonQuery(0, updateQuery);
                }
            }
        }

        /// <summary>
        /// Deletes the stored values of one attribute for instances of one class, across all
        /// primitive-type tables, then queues the attribute row for removal.
        /// </summary>
        private void _removeObsoleteMeasurements(int attrId, int classId) {
            string msgStart = string.Format("Remove data for obsolete attribute id={0}, classId={1}", attrId, classId);
            int msg = Log.writeStartEx(LogLevel.ApplicationWarning, msgStart);

            string query = "delete from [drwifi_{0}] where attributeId=@0 and instanceId in (select id from [drwifi_instance] where classId=@1)";
            int rowCount = 0;
            // Type of the stored data is not known here, so every primitive-type table is cleared;
            // rowCount sums the affected rows reported for each.
            foreach (string t in Belronor.WiFiOwl.Utils.Model.PrimitiveTypes) {
                rowCount += _Db.executeNonQuery(0, string.Format(query, t), attrId, classId);
            }

            _addMeasurementToRemove(attrId);
            Log.write(LogLevel.ApplicationDebug, "{0} measurements were removed", rowCount);

            Log.writeOk(msg, LogLevel.ApplicationWarning, msgStart);
        }

        /// <summary>
        /// Removes the instances and references under one member for one class via the stored
        /// procedure, then queues the member row for removal.
        /// </summary>
        private void _removeObsoleteCompositeMembers(int memberId, int classId) {
            string msgStart = string.Format("Remove data for obsolete member id={0}, classId={1}", memberId, classId);
            int msg = Log.writeStartEx(LogLevel.ApplicationWarning, msgStart);

            int count = _Db.executeInt(0, "exec sp_drwifi_remove_member_instances @0, @1", memberId, classId);
            if (count > 0) {
                Log.write(LogLevel.ApplicationWarning, "{0} instances and/or references were removed", count);
            }

            _addMemberToRemove(memberId);

            Log.writeOk(msg, LogLevel.ApplicationWarning, msgStart);
        }

        /// <summary>
        /// Returns the id the class will carry after migration: the first old id if the class was
        /// matched, else the new model's own class id.
        /// </summary>
        private int _getClassResultId(ModelClass cls) {
            if (m_classesMigration.ContainsKey(cls)) {
                ArrayList oldIds = m_classesMigration[cls] as ArrayList;
                return (int)oldIds[0];
            }
            return _Ctx.DbModel.getClassId(cls);
        }

        /// <summary>
        /// New means no old class was mapped to it during comparison.
        /// </summary>
        private bool _isClassNew(ModelClass cls) {
            return !m_classesMigration.ContainsKey(cls);
        }

        /// <summary>
        /// Appends to the id list, so several old classes (e.g. an old class and its renamed
        /// predecessor) can map to one new class; the first added id survives.
        /// </summary>
        private void _addClassMigration(ModelClass newClass, int oldClassId) {
            ArrayList oldIds = null;
            if (m_classesMigration.ContainsKey(newClass)) {
                oldIds = m_classesMigration[newClass] as ArrayList;
            }
            else {
                oldIds = new ArrayList();
                m_classesMigration.Add(newClass, oldIds);
            }
            oldIds.Add(oldClassId);
        }

        /// <summary>
        /// Walks the Base chain to the top declaration and keys on it, so overrides in subclasses
        /// and their old ids share one entry.
        /// </summary>
        private void _addMemberMigration(ModelClass cls, ModelMember newMember, int oldMemberId) {
            ModelMember topm = newMember;
            while (newMember.Base != null)
                newMember = newMember.Base;
            // Reported as moved when the matched member overrides another or its top declaration
            // is owned by a different class than the one compared.
            if (topm != newMember || newMember.OwnerClass != cls) {
                onFindModelDiff("Member '{0}.{1}' was moved to superclass '{2}'", cls, topm, newMember.OwnerClass);
            }
            ArrayList oldIds = null;
            if (m_membersMigration.ContainsKey(newMember)) {
                oldIds = m_membersMigration[newMember] as ArrayList;
            }
            else {
                oldIds = new ArrayList();
                m_membersMigration.Add(newMember, oldIds);
            }
            oldIds.Add(oldMemberId);
        }

        /// <summary>
        /// Same keying as _addMemberMigration, plus recording the old type by old id when it
        /// differs from the new member's type.
        /// </summary>
        private void _addMeasMigration(ModelClass cls, ModelMember newMember, int oldMemberId, string oldtype) {
            ModelMember topm = newMember;
            while (newMember.Base != null)
                newMember = newMember.Base;
            if (topm != newMember || newMember.OwnerClass != cls) {
                onFindModelDiff("Member '{0}.{1}' was moved to superclass '{2}'", cls, topm, newMember.OwnerClass);
            }
            ArrayList oldIds = null;
            if (m_measMigration.ContainsKey(newMember)) {
                oldIds = m_measMigration[newMember] as ArrayList;
            }
            else {
                oldIds = new ArrayList();
                m_measMigration.Add(newMember, oldIds);
            }
            oldIds.Add(oldMemberId);
            if (oldtype != null && Belronor.WiFiOwl.Utils.Model.baseType2string(newMember) != oldtype) {
                m_oldTypesForMeas[oldMemberId] = oldtype;
            }
        }

        /// <summary>
        /// ArrayList.Contains keeps each id once even when several classes report it.
        /// </summary>
        private void _addMemberToRemove(int id) {
            if (!m_membersToRemove.Contains(id))
                m_membersToRemove.Add(id);
        }

        private void _addMeasurementToRemove(int id) {
            if (!m_measurementsToRemove.Contains(id))
                m_measurementsToRemove.Add(id);
        }

        /// <summary>
        /// Rewrites metadata members first, then measurements, then classes; for each entry the
        /// first old id is renamed and re-owned and every further old id has its data repointed to
        /// that first id.
        /// </summary>
        private void _migrateMetaData(IModelMigrationCallback callback) {
            int msg = Log.writeStartEx(LogLevel.ApplicationInformation, "Migrate model metadata");

            foreach (ModelMember member in m_membersMigration.Keys) {
                ArrayList oldIds = m_membersMigration[member] as ArrayList;
                // First old id becomes the surviving id; -1 is passed because no repointing
                // happens for it.
                int newId = Convert.ToInt32(oldIds[0]);
                _migrateMetaDataForMember(newId, member, false, -1);
                for (int i = 1; i < oldIds.Count; i++)
                    _migrateMetaDataForMember((int)oldIds[i], member, true, newId);
            }
            callback.progress(35);
            Log.write(LogLevel.ApplicationInformation, "members migrated");
            foreach (ModelMember measMember in m_measMigration.Keys) {
                ArrayList oldIds = m_measMigration[measMember] as ArrayList;
                int newId = Convert.ToInt32(oldIds[0]);
                _migrateMetaDataForMeasurement(newId, measMember, false, -1);
                for (int i = 1; i < oldIds.Count; i++)
                    _migrateMetaDataForMeasurement((int)oldIds[i], measMember, true, newId);
            }
            callback.progress(55);
            Log.write(LogLevel.ApplicationInformation, "meas migrated");
            foreach (ModelClass cls in m_classesMigration.Keys) {
                ArrayList oldIds = m_classesMigration[cls] as ArrayList;
                int newId = Convert.ToInt32(oldIds[0]);
                _migrateMetaDataForClass(newId, cls, false, -1);
                for (int i = 1; i < oldIds.Count; i++)
                    _migrateMetaDataForClass((int)oldIds[i], cls, true, newId);
            }
            callback.progress(70);
            Log.write(LogLevel.ApplicationInformation, "classes migrated");

            Log.writeOk(msg, LogLevel.ApplicationInformation, "Migrate model metadata");
        }

        /// <summary>
        /// Either repoints instance and reference rows from oldId to newId, or renames and re-owns
        /// the surviving member row to the class's post-migration id.
        /// </summary>
        private void _migrateMetaDataForMember(int oldId, ModelMember newMember, bool isHaveToChangeId, int newId) {
            if (isHaveToChangeId) {
                string query = "update [drwifi_{0}] SET memberId=@0 where memberId=@1";
                _Db.executeNonQuery(0, string.Format(query, "instance"), newId, oldId);
                _Db.executeNonQuery(0, string.Format(query, "reference"), newId, oldId);
            }
            else {
                string query = "update [drwifi_member] set [ownerClassId]=@0, [name]=@1 where [id]=@2";
                _Db.executeNonQuery(0, query, _getClassResultId(newMember.OwnerClass), newMember.Name, oldId);
            }
        }

        /// <summary>
        /// When the stored type changed, first moves all values of this attribute from the old type
        /// table to the new member's table, then repoints or renames as for members.
        /// </summary>
        private void _migrateMetaDataForMeasurement(int oldId, ModelMember newMember, bool isHaveToChangeId, int newId) {
            string oldtype = m_oldTypesForMeas[oldId] as string;
            if (oldtype != null) {
                int msg = Log.writeStartEx(LogLevel.ApplicationInformation, "Moving measurements for member '{2}' from '{0}' to '{1}'",
                    oldtype, Belronor.WiFiOwl.Utils.Model.baseType2string(newMember), newMember);
                // Moves rows instance by instance with a cursor, inserting into the new table and
                // deleting from the old one; @@fetch_status -2 skips rows that vanished while the
                // cursor was open.
                int num = _Db.executeNonQuery(0, string.Format(
                    @"
                    DECLARE @count bigint
                    SET @count = 0
                    DECLARE @iid int
                    
                    DECLARE insts CURSOR 
                        FOR select distinct instanceId from [{0}] where attributeId=@0;
                    OPEN insts;
                    FETCH NEXT FROM insts INTO @iid
                    WHILE (@@fetch_status <> -1)
                        BEGIN
	                        IF (@@fetch_status <> -2)
	                        BEGIN
                                insert into [{1}] (instanceId, attributeId, timestamp, value)
                                    select instanceId, attributeId, timestamp, value from [{0}]
                                        where instanceId=@iid and attributeId=@0;
		                        delete from [{0}] where instanceId=@iid and attributeId=@0;
                                SET @count = @count + @@ROWCOUNT
	                        END
                            FETCH NEXT FROM insts INTO @iid
                        END

                    CLOSE insts
                    DEALLOCATE insts
                    SELECT @count", 
                        Belronor.WiFiOwl.Utils.Model.getTableForPrimitiveType(oldtype), 
                        Belronor.WiFiOwl.Utils.Model.getTableForMeasurement(newMember)), oldId);
                // Each moved value is inserted once and deleted once in the batch, and the logged
                // figure is the returned count halved.
                Log.writeOk(msg, LogLevel.ApplicationInformation, "{0} measurements were moved", num / 2);
            }

            // Values already in the new table by now, so repointing changes attributeId there.
            if (isHaveToChangeId) {
                string query = "update [{0}] SET attributeId=@0 where attributeId=@1;";
                _Db.executeNonQuery(0, string.Format(query, Belronor.WiFiOwl.Utils.Model.getTableForMeasurement(newMember)), newId, oldId);
            }
            else {
                string query = "update [drwifi_attribute] set [ownerClassId]=@0, [name]=@1 where [id]=@2;";
                _Db.executeNonQuery(0, query, _getClassResultId(newMember.OwnerClass), newMember.Name, oldId);
            }
        }

        /// <summary>
        /// Either repoints instances from oldId to newId, or makes the old class row take over the
        /// new model's class identity and deletes the new model's own row.
        /// </summary>
        private void _migrateMetaDataForClass(int oldId, ModelClass newClass, bool isHaveToChangeId, int newId) {
            if (isHaveToChangeId) {
                string query = "update [drwifi_{0}] SET classId=@0 where classId=@1";
                _Db.executeNonQuery(0, string.Format(query, "instance"), newId, oldId);
            }
            else {
                // Parameters: @0 model id, @1 name, @2 role table, @3 table, @4 old class id, @5
                // new model class id. A copy of the old row is inserted with a "-tmp" suffix, the
                // old row takes the new values and @5's inheritance level, and @5's table names
                // are cleared.
                string query =
@"
                    insert into [drwifi_class] (modelId, name, roleTableName, tableName, inheritanceLevel)
                        select [modelId], [name] + '-tmp', [roleTableName], [tableName], inheritanceLevel
                            from [drwifi_class] where [id]=@4;
                    declare @inhLevel int;
                    select @inhLevel=[inheritanceLevel] from [drwifi_class] where id=@5;
                    update [drwifi_class]
                        set [modelId]=@0, [name]=@1, [roleTableName]=@2, [tableName]=@3,
                            [inheritanceLevel]=@inhLevel
                        where [id]=@4;
                    update [drwifi_class]
                        set [roleTableName]=NULL, [tableName]=NULL where [id]=@5;";

                string tmpquery = @"delete from [drwifi_class] where id=@0;";
                // Root classes (no BaseClass) get a NULL role table name.
                _Db.executeNonQuery(0, query, _Ctx.DbModel.ModelId, newClass.Name,
                    newClass.BaseClass == null ? null : _Ctx.DbModel.getClassRoleTable(newClass), _Ctx.DbModel.getClassTable(newClass),
                    oldId, _Ctx.DbModel.getClassId(newClass));
                // New model's own class row is deleted once the old row carries its identity;
                // instances keep pointing at the old id.
                _Db.executeNonQuery(0, tmpquery, _Ctx.DbModel.getClassId(newClass));
            }
        }

        /// <summary>
        /// Deletes queued member and attribute rows, skipping any id that still appears in a
        /// migration list. Example: id 7 queued and also listed under a migrated member is kept.
        /// </summary>
        private void _removeAllObsolete() {
            ArrayList membersDeleteIds = new ArrayList();
            foreach (int i in m_membersToRemove) {
                bool flag = true;

                foreach (ArrayList l in m_membersMigration.Values) {
                    if (l.Contains(i)) {
                        flag = false;
                        break;
                    }
                }
                if (flag)
                    membersDeleteIds.Add(i);
            }
            if (membersDeleteIds.Count > 0) {
                // Ids are joined with commas into an IN list; the block is skipped when nothing
                // remains, avoiding an empty IN ().
                _Db.executeNonQuery(0, string.Format("delete from [drwifi_member] where id in ({0})", Belronor.WiFiOwl.Utils.Str.concat(membersDeleteIds, ",")));
            }

            ArrayList measDeleteIds = new ArrayList();
            foreach (int i in m_measurementsToRemove) {
                bool flag = true;
                foreach (ArrayList l in m_measMigration.Values) {
                    if (l.Contains(i)) {
                        flag = false;
                        break;
                    }
                }

                if (flag)
                    measDeleteIds.Add(i);
            }
            if (measDeleteIds.Count > 0) {
                _Db.executeNonQuery(0, string.Format("delete from [drwifi_attribute] where id in ({0})", Belronor.WiFiOwl.Utils.Str.concat(measDeleteIds, ",")));
            }
        }

        /// <summary>
        /// Finds classes and declared members of the new model that no old item was mapped to,
        /// re-owning new member rows to the surviving class id, and queuing the new model's rows
        /// for members that were migrated into new classes.
        /// </summary>
        private void _lookForNewMembersAndMeasurements() {
            Log.writeStart(LogLevel.ApplicationDebug, "Looking for new members");
            foreach (ModelClass cls in _Ctx.Model.ModelClasses) {
                if (_isClassNew(cls)) {
                    onFindModelDiff("New class {0}", cls);
                }
                foreach (ModelMember member in cls.ClassMembers) {
                    // Only declarations are checked; overrides share their top declaration's
                    // migration entry.
                    if (member.Base == null) {
                        if (Belronor.WiFiOwl.Utils.Model.isComposite(member)) {
                            if (!m_membersMigration.ContainsKey(member)) {
                                onFindModelDiff("New member {0}.{1}", cls, member);
                                // Member is new, so the new model's own row is kept and only
                                // pointed at the class id that survives the migration.
                                _Db.executeNonQuery(0, "update [drwifi_member] set [ownerClassId]=@0 where [id]=@1",
                                    _getClassResultId(cls), _Ctx.DbModel.getMemberId(member));
                            }
                            else {
                                // Old member row survives for it, so the new model's duplicate row
                                // is queued for removal when its class is new.
                                if (_isClassNew(cls)) {
                                    _addMemberToRemove(_Ctx.DbModel.getMemberId(member));
                                    Log.write(LogLevel.ApplicationDebug, "Member {0}.{1} is in new class and should be post-processed", cls, member);
                                }
                            }
                        }
                        else if (Belronor.WiFiOwl.Utils.Model.isCollAttribute(member)) {
                            if (!m_measMigration.ContainsKey(member)) {
                                onFindModelDiff("New member {0}.{1}", cls, member);
                                _Db.executeNonQuery(0, "update [drwifi_attribute] set [ownerClassId]=@0 where [id]=@1",
                                    _getClassResultId(cls), _Ctx.DbModel.getMemberId(member));
                            }
                            else {
                                if (_isClassNew(cls)) {
                                    _addMeasurementToRemove(_Ctx.DbModel.getMemberId(member));
                                    Log.write(LogLevel.ApplicationDebug, "Member {0}.{1} is in new class and should be post-processed", cls, member);
                                }
                            }
                        }
                    }
                }
            }
            Log.writeOk(LogLevel.ApplicationDebug, "Looking for new members");
        }

        /// <summary>
        /// Post-rename table, used only when an old class name no longer exists in the new model;
        /// returns null for names without a rename.
        /// </summary>
        public string getClassRename(string name) {
            if (name == "DLinkIeee802dot11NetworkInterface") 
                return "DLinkSnmpNetworkInterface";
            else if (name == "SnmpNetworkInterface")
                return "NetworkInterface";
            else if (name == "SnmpAccessPoint")
                return "AccessPoint";
            return null;
        }

        /// <summary>
        /// Pre-rename table checked before any name lookup; only old models below the given version
        /// rename NetworkInterface to BasicNetworkInterface.
        /// </summary>
        public string getClassRenamePre(string name) {
            if (name == "NetworkInterface" && m_oldModelInfo.Version < new Version("1.12.10"))
                return "BasicNetworkInterface";
            return null;
        }

        /// <summary>
        /// Type names are compared by suffix, so any name ending in "int" counts as integer.
        /// Examples: "int" to "double" is true, "double" to "int" true, "string" to "int" true,
        /// anything to "string" true, "double" to "bool" false.
        /// </summary>
        private bool _isConversionPossible(string from, string to) {
            if (to == "string")
                return true;
            if (to == "double" && from.EndsWith("int"))
                return true;
            if (to.EndsWith("int") && from.EndsWith("int"))
                return true;
            if (from == "double" && to.EndsWith("int"))
                return true;
            if (to.EndsWith("int") && from.EndsWith("string"))
                return true;
            return false;
        }

        /// <summary>
        /// Formats the message once, logs it and forwards it to the callback set by execute.
        /// </summary>
        internal void onFindModelDiff(string msg, params object[] pars) {
            string message = string.Format(msg, pars);
            Log.write(LogLevel.ApplicationInformation, "Find diff: {0}", message);
            m_callback.onFindModelDiff(message);
        }

        internal void onSkipItem(string msg, params object[] pars) {
            string message = string.Format(msg, pars);
            Log.write(LogLevel.ApplicationInformation, "Skip: {0}", message);
            m_callback.onSkipItem(message);
        }

        /// <summary>
        /// Reports old and new versions to the callback; execute calls it before any comparison.
        /// </summary>
        internal void setModelVersions(Version oldv, Version newv) {
            m_callback.setModelVersions(oldv, newv);
        }

        private Belronor.WiFiOwl.DbApi.Database _Db {
            get { return m_db; }
        }

        private ICfgContext _Ctx {
            get { return m_ctx; }
        }
    }
}
