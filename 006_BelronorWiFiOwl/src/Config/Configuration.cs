namespace Belronor.WiFiOwl.Config
{
using System;
using System.Collections;
using System.Data;
using System.Data.SqlClient;
using System.Xml;
using System.Xml.XPath;
using System.EnterpriseServices;
using System.IO;
using System.Collections.Generic;

using Str = Belronor.WiFiOwl.Utils.Str;
using Model = Belronor.WiFiOwl.Model;
using DbApi = Belronor.WiFiOwl.DbApi;
using FatalException = Belronor.WiFiOwl.CommonTools.FatalException;
using GenericException = Belronor.WiFiOwl.Utils.GenericException;
using Log = Belronor.WiFiOwl.CommonTools.Log;
using LogLevel = Belronor.WiFiOwl.CommonTools.LogLevel;

using Belronor.WiFiOwl.Config.ModelMigration;

/// <summary>
/// Configuration-related database operations
/// </summary>
[EventTrackingEnabled(true)]
[JustInTimeActivation(true)]
[Transaction(TransactionOption.Supported)]
public class Configuration : DbApi.ServicedComponentEx
{
    /// <summary>
    /// Non-xml characters which needed to be remove in text strings
    /// </summary>
    private static String[] s_nonXmlChars = null;
    #region database stuff

    private DbApi.Database m_db = null;
    private bool m_useExternDb = false; // reuse existing Db object

    /// <summary> </summary>
    public Configuration()
    {
    }

    /// <summary>
    /// Get instance object from identifier <paramref name="guid"/>.
    /// If instance doesn't exist in configuration, function returns <b>null</b>.
    /// </summary>
    public Instance getInstance(IModelContext ctx, Guid guid)
    {
        try
        {
            int instanceId = Db.getInstanceIdByGuid(ctx.Model, guid);
            return getInstance(ctx, instanceId);
        }
        finally
        {
            // Each public call disconnects when it finishes. While migrate has installed its own
            // Database, _disconnectDb leaves that connection open.
            _disconnectDb();
        }
    }

    /// <summary>
    /// Checks root/owner instance for monitoring using for considering only monitored AccessPoints mode.
    /// AccessPoint instance is considered as not monitored if 'MonitoringStatus' is not positive.
    /// Network interface, VLAN interface and associated clients of monitored access point are considered
    /// as monitored entities.
    /// </summary>
    /// <param name="ctx">Model context</param>
    /// <param name="inst">Checked instance</param>
    /// <returns>Checked result</returns>
    public bool checkInstance(IModelContext ctx, Instance inst)
    {
        // Checks root/owner instance for monitoring using for considering only monitored AccessPoints mode
        // Skip devices which are not monitoring
        if (ctx.isOnlyMonitoredDevices() && inst != null)
        {
            // The checks run only in monitored-devices mode, and a null instance passes. An access
            // point is hidden when MonitoringStatus is 0 or negative. int.Parse throws if the
            // stored value is not an integer.
            if (inst.Class.IsInstanceOfClass("BasicAccessPoint"))
            {
                Attributes attrs = getAttributes(ctx, inst);
                bool ap_isMonitoredDevice = (int.Parse(attrs["MonitoringStatus"].Value) > 0);
                if (!ap_isMonitoredDevice)
                    return false;
            }
            else if ((inst.Class.IsInstanceOfClass("BasicNetworkInterface")) ||
                     (inst.Class.IsInstanceOfClass("VlanInterface")) ||
                     (inst.Class.IsInstanceOfClass("BasicAssociatedClient")))
            {
                // check if it's an interface or associated client of monitored access-point
                Instance ownerInst = getInstance(ctx, inst.OwnerId);
                // getInstance applies this same check to the owner. So an interface, VLAN or
                // client of an unmonitored access point comes back null here and is hidden too.
                if (ownerInst == null)
                    return false;
            }
        }
        // Instances of every other class are always visible.
        return true;
    }

    /// <summary>
    /// Get instance object from identifier <paramref name="id"/>.
    /// If instance doesn't exist in configuration, function returns <b>null</b>.
    /// </summary>
    public Instance getInstance(IModelContext ctx, int id)
    {
        try
        {
            string sql = @"SELECT * FROM [drwifi_instance] WHERE id = @0;";
            Instance res = null;
            // The model id is passed as an extra parameter that the statement does not reference.
            using (SqlDataReader rdr = Db.executeReader(sql, id, ctx.DbModel.ModelId))
            {
                Instance[] instances = Instance.fillListFromReader(ctx, rdr, false);
                if (instances.Length > 0)
                    res = instances[0];
                else
                    res = null;
            }

            // Hidden instances come back as null, exactly like ids that do not exist.
            return checkInstance(ctx, res) ? res : null;
        }
        finally
        {
            _disconnectDb();
        }
    }

    public object getInstanceCollectableAttribute(IModelContext ctx, Instance inst, string memberName,
        DateTime timestamp)
    {
        try
        {
            // The value table depends on the member's type, so its name is put in through
            // String.Format. The values themselves stay as parameters.
            string sql = @"SELECT [value] FROM [drwifi_{0}]
				WHERE attributeId = @0 AND instanceId = @1 AND [timestamp] = @2;";

            // Obtain member by class and its name
            Model.ModelMember member = inst.Class.AllMembersEx[memberName];
            // An unknown member name gives null rather than an exception.
            if (member == null)
                return null;

            sql = String.Format(sql, Belronor.WiFiOwl.Utils.Model.getTableSuffix(member));
            SqlCommand command = Db.createCommandEx(sql,
                ctx.DbModel.getMemberId(inst.Class.AllMembersEx[memberName]),
                inst.Id,
                timestamp);

            object result = command.ExecuteScalar();
            // ExecuteScalar returns null when no row matches and DBNull when the value is NULL.
            // Both come back as null.
            return System.DBNull.Value == result ? null : result;
        }
        finally
        {
            _disconnectDb();
        }
    }

    /// <summary> Get entire configuration as XML. </summary>
    /// <param name="ctx">Model context</param>
    /// <returns>structure-attributes XML document</returns>
    public XPathNavigator getRootInstances(IModelContext ctx)
    {
        // XmlTextWriter with a null encoding writes UTF-8. The stream is rewound before
        // XmlDocument.Load reads what was just written.
        MemoryStream stream = new MemoryStream();
        XmlTextWriter writer = new XmlTextWriter(stream, null);
        // Write instance to XmlTextWriter
        writer.WriteStartElement("instances");
        foreach (Instance inst in getRootInstancesEx(ctx))
        {
            inst.serializeToXml(writer);
        }
        writer.WriteEndElement();
        writer.Flush();

        // Load instance XML-document from memory stream
        stream.Position = 0;
        XmlDocument doc = new XmlDocument();
        doc.Load(stream);
        writer.Close();

        return doc.CreateNavigator();
    }

    /// <summary> Get entire configuration as Instances </summary>
    public Instance[] getRootInstancesEx(IModelContext ctx)
    {
        // A root is any instance of the model's root class. Only the first one is used by
        // getRootInstance.
        return selectInstances(ctx, null, null, ctx.Model.RootObject.Class);
    }

    /// <summary> Get configuration root node as <see cref="Instance"/>. </summary>
    public Instance getRootInstance(IModelContext ctx)
    {
        Instance[] rootInsts = getRootInstancesEx(ctx);
        return rootInsts.Length > 0 ? rootInsts[0] : null;
    }

    /// <summary> Add the new root instance with specified structure and attributes </summary>
    public Instance addRootInstance(IModelContext ctx, Attributes attrs)
    {
        try
        {
            // The class table name comes from the model, so the detail row is inserted through
            // dynamic SQL. @@IDENTITY holds the id generated by the preceding insert.
            string sql = String.Format(@"
			        INSERT INTO [drwifi_instance](classId, guid, agential)
				        VALUES(@0, newid(),0);

			        DECLARE @instanceId int;
			        SELECT @instanceId=@@IDENTITY;

			        EXEC(N'INSERT INTO [{0}](instanceId) VALUES('+ @instanceId + N')');
			        SELECT @instanceId", ctx.DbModel.getClassTable(ctx.Model.RootObject.Class));
            Instance inst = getInstance(ctx, Db.executeInt(sql, ctx.DbModel.getClassId(ctx.Model.RootObject.Class)));

            // set defauls for up to date model
            bool wasConflict = false;
            // Defaults are applied to the new instance before the first write. The write is not
            // traced because the root has nothing above it to mark.
            attrs.setDefaults(new CfgContext(ctx, this), inst);
            updateAttributes(ctx, inst, attrs, false, out wasConflict);

            return inst;
        }
        finally
        {
            _disconnectDb();
        }
    }

    /// <summary> Select childs by filtering parameters </summary>
    /// <param name="ctx">Model context</param>
    /// <param name="owner">Instance owner. If it is null then owner is not used.</param>
    /// <param name="member">Instance's structural member owned by 'owner' instance. If it is null then the member is not used.</param>
    /// <param name="cls">Instance's class. If it is null then use member.Class.</param>
    /// <param name="attrs">Instance's attributes. If it is null then not used.</param>
    /// <param name="selectAttrs">Define what attributes of instance have to be read.</param>
    /// <returns>Instance array</returns>
    public Instance[] selectInstances(IModelContext ctx,
        Instance owner,
        Model.ModelMember member,
        Model.ModelClass cls,
        Attributes attrs,
        bool selectAttrs)
    {
        try
        {
            // Basic select query
            string sqlSelect = @"SELECT i.*";

            // Build queries from table names
            string sqlTables = String.Format(" FROM [{0}] i",
                member != null && member.MemberType == Model.Type.ReferenceType
                    ? "drwifi_referent"
                    : "drwifi_instance");

            // Build queries of restriction for each member
            string sqlRestrict = null;

            // Build the parameters collection
            ArrayList sqlParams = new ArrayList();
            if (owner != null)
            {
                // Each placeholder number equals the list size before the value is added. That
                // keeps @n aligned with its parameter position for buildSqlWhereClause, which
                // appends after these.
                Str.concat(ref sqlRestrict, String.Format("i.ownerId=@{0}", sqlParams.Count),
                    " AND ");
                sqlParams.Add(owner.Id);
            }

            if (member != null)
            {
                Str.concat(ref sqlRestrict, String.Format("i.memberId=@{0}", sqlParams.Count),
                    " AND ");
                sqlParams.Add(ctx.DbModel.getMemberId(member));
            }

            Model.ModelClass cRestr;
            if (cls != null)
                cRestr = cls;
            else
            {
                // With no explicit class, the filter attributes decide which class table to join.
                // Empty or null attributes mean no class join at all.
                cRestr = attrs == null || attrs.IsEmpty ? null : attrs.Class;
            }

            // Prepare restrictions on attributes
            if (cRestr != null)
            {
                Str.concat(ref sqlTables, String.Format("[{0}] a", ctx.DbModel.getClassTable(cRestr)), ", ");
                Str.concat(ref sqlRestrict, "i.id=a.instanceId", " AND ");
                if (attrs != null && !attrs.IsEmpty)
                {
                    Str.concat(ref sqlRestrict, attrs.buildSqlWhereClause(sqlParams), " AND ");
                }
            }

            Object[] parameters = new Object[sqlParams.Count];
            sqlParams.CopyTo(parameters); // there are SqlParameter objects there


            // Get class for select attributes
            if (cRestr == null && member != null)
                cRestr = member.Class;

            // Select children
            if (selectAttrs && cRestr != null)
            {
                // prepare list for selecting
                ArrayList incCls = new ArrayList();
                // The base class and every derived class get a separate query. i.classId must
                // equal that class's id, so each instance is read once, through its own class
                // table, with all of its columns.
                Belronor.WiFiOwl.Utils.Model.getAllDerived(cRestr, incCls);
                incCls.Add(cRestr);

                ArrayList instances = new ArrayList();
                foreach (Model.ModelClass c in incCls)
                {
                    // The class-restriction alias a and the per-class alias g can refer to
                    // different tables of the same instance.
                    string sql = sqlSelect + ", g.*" + sqlTables;
                    Str.concat(ref sql, "[" + ctx.DbModel.getClassTable(c) + "] g", ", ");
                    Str.concat(ref sql, sqlRestrict, " WHERE ");
                    sql += " AND i.id=g.instanceId AND i.classId=" + ctx.DbModel.getClassId(c);

                    using (SqlDataReader rdr = Db.executeReader(sql, parameters))
                    {
                        instances.AddRange(Instance.fillListFromReader(ctx, rdr, true));
                    }
                }

                ArrayList visibInstances = new ArrayList();
                foreach (Instance inst in instances)
                {
                    // Rows are filtered after they are read, so in monitored-devices mode the
                    // result can be shorter than the row count.
                    if (checkInstance(ctx, inst))
                    {
                        visibInstances.Add(inst);
                    }
                }

                return (Instance[])visibInstances.ToArray(typeof (Instance));
            }
            // Else don't load attributes and used main class
            else
            {
                // Without any restriction this reads every row of the table.
                string sql = Str.concat(sqlSelect + sqlTables, sqlRestrict, " WHERE ");
                ArrayList instances = new ArrayList();
                using (SqlDataReader rdr = Db.executeReader(sql, parameters))
                {
                    // Rows are read without attributes, so the instances carry only their key
                    // data.
                    instances.AddRange(Instance.fillListFromReader(ctx, rdr, false)); // attributes are not set but table key
                }

                ArrayList visibInstances = new ArrayList();
                foreach (Instance inst in instances)
                {
                    if (checkInstance(ctx, inst))
                    {
                        visibInstances.Add(inst);
                    }
                }

                return (Instance[])visibInstances.ToArray(typeof (Instance));
            }
        }
        finally
        {
            _disconnectDb();
        }
    }

    /// <summary> Select childs by filtering parameters </summary>
    /// <param name="owner">Instance owner. If it is null then owner is not used.</param>
    /// <param name="member">Instance's structural member owned by 'owner' instance. If it is null then the member is not used.</param>
    /// <param name="cls">Instance's class. If it is null then it is equal to member.Class.</param>
    public Instance[] selectInstances(IModelContext ctx, Instance owner, Model.ModelMember member, Model.ModelClass cls)
    {
        return selectInstances(ctx, owner, member, cls, null, false);
    }

    /// <summary> Select childs by filtering parameters when filtering attributes is defined </summary>
    /// <param name="owner">Instance owner. If it is null then owner is not used.</param>
    /// <param name="member">Instance's structural member owned by 'owner' instance. If it is null then the member is not used.</param>
    /// <param name="cls">Instance's class. If it is null then it is equal to member.Class.</param>
    /// <param name="attrs">Instance's attributes used for filtering. If it is null then not used.</param>
    public Instance[] selectInstances(IModelContext ctx,
        Instance owner,
        Model.ModelMember member,
        Model.ModelClass cls,
        Attributes attrs)
    {
        return selectInstances(ctx, owner, member, cls, attrs, false);
    }


    /// <summary> Select childs with its attributes by filtering parameters </summary>
    /// <param name="owner">Instance owner. If it is null then owner is not used.</param>
    /// <param name="member">Instance's structural member owned by 'owner' instance. If it is null then the member is not used.</param>
    /// <param name="cls">Instance's class. If it is null then it is equal to member.Class.</param>
    public Instance[] selectInstancesWithAttributes(IModelContext ctx,
        Instance owner,
        Model.ModelMember member,
        Model.ModelClass cls)
    {
        return selectInstances(ctx, owner, member, cls, null, true);
    }

    /// <summary> Select child instances owned by specified instance
    /// and which are connected with specified the connection </summary>
    /// <param name="ctx">Model context</param>
    /// <param name="inst">instance that can be owner for the children (if they have the same class)</param>
    /// <param name="rdef">connection definition</param>
    /// <returns>Instance array</returns>
    public Instance[] getRelatedInstances(IModelContext ctx, Instance inst, Model.RelationDefinition rdef)
    {
        try
        {
            string sql = null;
            for (int i = 0; i < rdef.FromMembers.Count; i++)
            {
                // Each pair of FromMembers and ToMembers columns becomes one equality condition.
                // The two lists are read by the same index, so they must be the same length.
                Str.concat(ref sql, String.Format("ia.[{0}]=ra.[{1}]", rdef.FromMembers[i], rdef.ToMembers[i]), " AND ");
            }

            sql =
                String.Format(
                    @"SELECT r.* FROM [drwifi_instance] r, [{0}] ia, [{1}] ra
                                WHERE ia.[instanceId]=@0 AND r.[id]=ra.[instanceId] AND {2}",
                    ctx.DbModel.getClassTable(inst.Class),
                    ctx.DbModel.getClassTable(rdef.ToClass), sql);
            ArrayList instances = new ArrayList();
            using (SqlDataReader rdr = Db.executeReader(sql, inst.Id))
            {
                instances.AddRange(Instance.fillListFromReader(ctx, rdr, false));
            }

            ArrayList visibInstances = new ArrayList();
            foreach (Instance instance in instances)
            {
                if (checkInstance(ctx, instance))
                {
                    visibInstances.Add(instance);
                }
            }

            return (Instance[])visibInstances.ToArray(typeof (Instance));
        }
        finally
        {
            _disconnectDb();
        }
    }

    /// <summary> Get first member instance </summary>
    public Instance getMemberInstance(IModelContext ctx, Instance owner, Model.ModelMember member)
    {
        Instance[] insts = getMemberInstances(ctx, owner, member);
        if (insts.Length > 0)
            return insts[0];
        else
            return null;
    }

    /// <summary> Get entire configuration (for specified member) as XML </summary>
    /// <param name="ctx">Model context</param>
    /// <param name="ownerId">the id of instance owns member instances</param>
    /// <param name="memberName">the name of member which instances are requested. If null, then the root instance is used</param>
    /// <returns>structure-attributes XML document</returns>
    public XPathNavigator getMemberInstances(IModelContext ctx, int ownerId, string memberName)
    {
        try
        {
            MemoryStream stream = new MemoryStream();
            XmlTextWriter writer = new XmlTextWriter(stream, null);
            // Write instance to XmlTextWriter
            writer.WriteStartElement("instances");

            // Set owner of instances
            Instance owner = getInstance(ctx, ownerId);
            Model.ModelMember member = null;
            if (memberName != null)
            {
                // A null member name selects all of the owner's instances whatever their member.
                // An unknown name throws.
                member = owner.Class.AllMembers[memberName];
                if (member == null)
                    throw new GenericException("Member '{0}' not found in the class '{1}'", memberName, owner.Class.Name);
            }

            foreach (Instance inst in getMemberInstances(ctx, owner, member))
            {
                inst.serializeToXml(writer);
            }

            writer.WriteEndElement();
            writer.Flush();

            // Load instance XML-document from memory stream
            stream.Position = 0;
            XmlDocument doc = new XmlDocument();
            doc.Load(stream);
            writer.Close();

            return doc.CreateNavigator();
        }
        finally
        {
            _disconnectDb();
        }
    }

    /// <summary> Select child member instances owned by specified instance </summary>
    /// <param name="ctx">Model context</param>
    /// <param name="owner">the instance owns member instances</param>
    /// <param name="member">the member which instances are selected</param>
    /// <returns>Instance array</returns>
    public Instance[] getMemberInstances(IModelContext ctx, Instance owner, Model.ModelMember member)
    {
        return selectInstances(ctx, owner, member, null);
    }

    /// <summary> Select instances of the specified class </summary>
    /// <param name="ctx">Model context</param>
    /// <param name="cls">instances which are returned are of this class or classes</param>
    /// <param name="gotHeirs">select derived classes</param>
    /// <returns>Instance array</returns>
    public Instance[] getClassInstances(IModelContext ctx, Model.ModelClass cls, Boolean gotHeirs)
    {
        // Selects instances of the class and its derived classes through the class-table join,
        // without loading attributes.
        return selectInstances(ctx, null, null, cls);
    }

    /// <summary>
    /// Add an instance to configuration file after specified instance (into specified
    /// member) which must exist there
    /// </summary>
    /// <param name="ctx">Model context</param>
    /// <param name="ownerId">owner of the added member</param>
    /// <param name="memberName">the name of the member to which add an instance</param>
    /// <param name="className">the class of the new instance</param>
    public XPathNavigator addMemberInstance(IModelContext ctx, int ownerId, string memberName, string className,
        XPathNavigator xml)
    {
        try
        {
            Instance owner = getInstance(ctx, ownerId);
            Model.ModelMember member = owner.Class.AllMembers[memberName];
            Model.ModelClass cls = ctx.Model.ModelClasses[className];

            Instance newInst = addMemberInstance(ctx, owner, member, cls, new Attributes(cls, xml));
            return newInst.buildXmlDocument().CreateNavigator();
        }
        finally
        {
            _disconnectDb();
        }
    }

    /// <summary>
    /// Add an instance to configuration file after specified instance (into specified
    /// member) which must exist there
    /// </summary>
    /// <param name="ctx">Model context</param>
    /// <param name="owner">owner of the added member</param>
    /// <param name="member">the member to which add an instance</param>
    /// <param name="cls">the class of the new instance</param>
    /// <param name="attrs">the attributes of added instance, they must contain the structure field</param>
    /// <returns></returns>
    public Instance addMemberInstance(IModelContext ctx, Instance owner, Model.ModelMember member,
        Model.ModelClass cls, Attributes attrs)
    {
        try
        {
            // The agent row is created only for the agential class, using the flag passed as @3.
            // The class table name is passed as @4 and spliced into dynamic SQL.
            string sql = @"  INSERT INTO [drwifi_instance](memberId, ownerId, classId, guid, agential)
				            VALUES(@0, @1, @2, newid(), @3);
			            DECLARE @instanceId int;
			            SELECT @instanceId=@@IDENTITY;

			            EXEC(N'INSERT INTO [' + @4 + N'](instanceId) VALUES('+ @instanceId + N')');
			            IF (@3 = 1)
					            INSERT INTO [drwifi_agent](instanceId) VALUES(@instanceId);
			            SELECT @instanceId instanceId;";
            string methodName = string.Format("Add member '{1}' to iid={0}", owner.Id, member);
            Log.writeStart(LogLevel.Management, methodName);

            int newInstanceId = Db.executeInt(sql, ctx.DbModel.getMemberId(member), owner.Id, ctx.DbModel.getClassId(cls),
                cls.Name == Belronor.WiFiOwl.Utils.Model.AgentialClassName ? 1 : 0, ctx.DbModel.getClassTable(cls));

            Instance newInst = getInstance(ctx, newInstanceId);
            // A null attribute set becomes an empty one, so defaults still get written.
            if (attrs == null)
                attrs = new Attributes(newInst.Class);

            // set defauls for up to date model
            bool wasConflict = false;
            attrs.setDefaults(new CfgContext(ctx, this), newInst);
            updateAttributes(ctx, newInst, attrs, false, out wasConflict);

            // Only the new instance's owner chain is marked. The attribute write above ran
            // untraced.
            _traceChanges(ctx, newInst);
            Log.writeOk(LogLevel.Management, methodName);

            return newInst;
        }
        finally
        {
            _disconnectDb();
        }
    }
    #endregion database stuff

    #region updating

    /// <summary>
    /// Changes the instance class, may be up or down the inheritance hierarchy
    /// </summary>
    /// <param name="ctx">context</param>
    /// <param name="inst">the instance</param>
    /// <param name="newClass">new class of the instance</param>
    /// <param name="newAttrs">new attribute values of the new instance of the new class</param>
    /// <param name="wasConflict">was edit conflict with another user session</param>
    /// <returns></returns>
    public Attributes changeInstanceClassAndUpdateAttributes(IModelContext ctx,
        Instance inst,
        Model.ModelClass newClass,
        Attributes newAttrs,
        out bool wasConflict)
    {
        try
        {
            // The class change runs on the same Database object, so it shares this call's
            // connection.
            InstanceClassChanging.execute(ctx, this, inst, newClass, Db);
            return updateAttributes(ctx, inst, newAttrs, out wasConflict);
        }
        finally
        {
            _disconnectDb();
        }
    }

    public void changeInstanceClass(IModelContext ctx,
        Instance inst,
        Model.ModelClass newClass)
    {
        try
        {
            InstanceClassChanging.execute(ctx, this, inst, newClass, Db);
            bool dummy;
            // The new class's defaults are not applied here. An empty attribute set is written,
            // with tracing.
            updateAttributes(ctx, inst, new Attributes(newClass), out dummy);
        }
        finally
        {
            _disconnectDb();
        }
    }

    /// <summary> Remove instance </summary>
    /// <param name="ctx">Model context</param>
    /// <param name="instanceId"></param>
    public void removeInstance(IModelContext ctx, int instanceId)
    {
        _removeInstance(ctx, getInstance(ctx, instanceId), true);
    }

    /// <summary> Remove the specified instance </summary>
    /// <param name="ctx">Model context</param>
    /// <param name="inst"></param>
    public void removeInstance(IModelContext ctx, Instance inst)
    {
        try
        {
            _removeInstance(ctx, inst, true);
        }
        finally
        {
            _disconnectDb();
        }
    }

    /// <summary> Remove the specified instance </summary>
    /// <param name="ctx">Model context</param>
    /// <param name="inst"></param>
    /// <param name="trace">When true then discovery methods will be called and false otherwise</param>
    private void _removeInstance(IModelContext ctx, Instance inst, bool trace)
    {
        // Do the removing of the instance
        string methodName = String.Format("Remove instance {0}", inst);
        int methodId = Log.writeStartEx(LogLevel.Management, methodName);
        Log.writeStart(LogLevel.Information, "Check references");

        bool hadAlertRef = false;
        ArrayList alertMemberIds = new ArrayList();
        // Owners that point to this instance are handled first, while the reference rows still
        // exist.
        using (DataTable refs = Db.executeIntoDataTable(@"
                SELECT [ownerId], [memberId] FROM [drwifi_reference]
                    WHERE [instanceId]=@0 GROUP BY [memberId], [ownerId]", inst.Id))
        {
            foreach (DataRow r in refs.Rows)
            {
                Model.ModelMember refMember = ctx.DbModel.getMemberById((int)r["memberId"]);
                // Alert owners can be numerous, so they are skipped here and deleted together in
                // one statement below.
                if (refMember.OwnerClass.Name == "Alert") // alerts reference to many instances
                {
                    hadAlertRef = true;
                    if (!alertMemberIds.Contains(r["memberId"]))
                        alertMemberIds.Add(r["memberId"]);
                    continue;
                }
                Instance owner = getInstance(ctx, (int)r["ownerId"]);
                if (owner != null)
                {
                    // An owner holding this instance in a single-valued reference is removed
                    // entirely. An owner holding it in an array reference only gets marked as
                    // changed.
                    if (!refMember.IsArray)
                        removeInstance(ctx, owner);
                    else
                        _traceChanges(ctx, owner);
                }
            }
        }

        // no alert refs no alert instances
        if (hadAlertRef)
        {
            int alertRemoved = Log.writeStartEx(LogLevel.Information, "Remove Simple instances quickly");
            int cnt = 0;
            foreach (object alertMemberId in alertMemberIds)
                cnt +=
                    Db.executeInt(
                        @"delete from drwifi_instance where [id] in (select [ownerId] from drwifi_reference where instanceId=@0 and [memberId]=@1); select @@rowcount;",
                        inst.Id, alertMemberId);
            Log.writeStart(LogLevel.Trace, "{0} alerts have been deleted", cnt);
            Log.writeOk(alertRemoved, LogLevel.Information, "Remove Simple instances quickly");
        }
        Log.writeOk(LogLevel.Information, "Check references");

        // For relations class of the instance
        //  (only unidirectional relations)
        Log.writeStart(LogLevel.Information, "Check relations");
        if (inst.Member.RelationList != null)
        {
            Attributes attrs = getAttributes(ctx, inst);
            ICfgContext ictx = new CfgContext(ctx, this);
            foreach (Model.RelationDefinition r in inst.Member.RelationList.Values)
            {
                // Only relations flagged DeleteChildren cascade. Every instance of the target
                // class is loaded and tested one by one.
                if (r.DeleteChildren)
                {
                    foreach (Instance rinst in selectInstances(ctx, null, null, r.ToClass))
                    {
                        if (Belronor.WiFiOwl.Utils.CfgRelations.isRelated(ictx, r, inst, attrs, rinst,
                            getAttributes(ctx, rinst)))
                        {
                            // Related instances and child instances are removed with tracing off,
                            // so only the top instance marks its owners.
                            _removeInstance(ctx, rinst, false);
                        }
                    }
                }
            }
        }
        Log.writeOk(LogLevel.Information, "Check relations");

        // Delete all children
        Log.writeStart(LogLevel.Information, "Remove descendants");
        // A null member selects every owned instance. Each one is removed recursively, depth
        // first.
        foreach (Instance inst2 in getMemberInstances(ctx, inst, null))
        {
            _removeInstance(ctx, inst2, false);
        }
        Log.writeOk(LogLevel.Information, "Remove descendants");

        // Do the state changes in the model
        if (trace)
            _traceChanges(ctx, inst);

        // Do not remove attribute store, because it will be removed foreign key in database
        Db.executeNonQuery(0, "exec sp_drwifi_remove_instance @0", inst.Id);

        Log.writeOk(methodId, LogLevel.Management, methodName);
    }

    /// <summary>
    /// Change an instance owner and structure element if the new owner can own an instance
    /// </summary>
    public void moveInstance(IModelContext ctx, Instance inst, Instance newOwner, Model.ModelMember newMember)
    {
        try
        {
            string methodName = String.Format("Move instance {0} to owner {1}, member {2}", inst, newOwner, newMember);
            Log.writeStart(LogLevel.Management, methodName);

            // The new owner's ability to hold the instance is not checked here, and no trace is
            // run.
            Db.executeNonQuery(
                "UPDATE [drwifi_instance] SET [ownerId]=@0, [memberId]=@1 WHERE [id]=@2", newOwner.Id,
                ctx.DbModel.getMemberId(newMember), inst.Id);

            Log.writeOk(LogLevel.Management, methodName);
        }
        finally
        {
            _disconnectDb();
        }
    }
    #endregion updating

    #region traversing

    #region traversing

    /// <summary>
    /// Traverse all structure elements and instances using ICfgBuilder approach
    /// </summary>
    /// <param name="ctx">Model context</param>
    /// <param name="root">traverse since this instance</param>
    /// <param name="builder">action object using for make instance and structure element handlings</param>
    /// <param name="rootData">this object send to ICfgBuilder.enterInstance(), if it is null, then this method does nothing and returns</param>
    public void traverse(IModelContext ctx, Instance root, ICfgBuilder builder, Object rootData)
    {
        _traverse(new CfgContext(ctx, this), root, builder, rootData);
    }

    /// <summary> </summary>
    private void _traverse(ICfgContext ctx, Instance root, ICfgBuilder builder, Object ownerData)
    {
        // enter owner
        Object rootData = builder.enterInstance(ctx, root, ownerData);
        // A null from enterInstance skips the whole subtree, and leaveInstance is not called for
        // it.
        if (rootData != null)
        {
            // traverse instances
            foreach (Model.ModelMember member in root.Class.AllMembers)
            {
                // evaluate only structured members
                if (!member.IsPrimitive)
                {
                    // enter the member
                    Object memberCfg = builder.enterMember(ctx, root, member, rootData);
                    // A null from enterMember skips that member's children and its leaveMember
                    // call.
                    if (memberCfg == null)
                        continue;

                    // traverse children
                    foreach (Instance inst in getMemberInstances(ctx, root, member))
                    {
                        _traverse(ctx, inst, builder, memberCfg);
                    }

                    // leave the member
                    builder.leaveMember(ctx, root, member, rootData, memberCfg);
                }
            }

            // leave owner
            builder.leaveInstance(ctx, root, ownerData, rootData);
        }
    }
    #endregion traversing


    #region blocking

    /// <summary>
    /// Check the instance can be elimitted from Model.Cfg.Model tree because there is proxy member and all instances are blocked
    /// </summary>
    public bool noProxyTreeItem(ICfgContext ctx, Instance inst, Model.ModelMember member)
    {
        // Always blocks the item every time. Exists blocks it only when the member has no
        // instances. Any other setting never blocks.
        bool block = Model.ProxyItemType.Always == member.ProxyTreeItem;

        // Calculate whether instances of that member exist
        if (Model.ProxyItemType.Exists == member.ProxyTreeItem)
        {
            Instance[] insts = getMemberInstances(ctx, inst, member);
            if (insts.Length == 0)
                block = true;
        }

        return block;
    }
    #endregion blocking

    #endregion traversing

    #region references

    /// <summary> </summary>
    public void addReference(IModelContext ctx, Instance owner, Model.ModelMember reference, Instance referent)
    {
        addReferences(ctx, owner, reference, new Instance[] {referent});
    }

    /// <summary> </summary>
    public void addReferences(IModelContext ctx, Instance owner, Model.ModelMember reference, Instance[] referents)
    {
        try
        {
            string methodName = String.Format("Add references from inst {0} member={1}", owner, reference);
            Log.writeStart(LogLevel.Information, methodName);
            bool changed = false;
            foreach (Instance referent in referents)
            {
                Log.write(LogLevel.Information, "Reference to inst {0}", referent);
                // A pair that already exists is left as is, so duplicates are ignored. @count of 0
                // means this call inserted the row.
                int nu = Db.executeInt(@"
                    DECLARE @count int;
                    SELECT @count=COUNT(*) FROM [drwifi_reference]
                        WHERE [instanceId]=@0 AND [ownerId]=@1 AND [memberId]=@2;
                    IF (@count = 0)
                        INSERT INTO [drwifi_reference] ([instanceId], [ownerId], [memberId])
                            VALUES(@0, @1, @2);
                    SELECT @count;
                ", referent.Id, owner.Id, ctx.DbModel.getMemberId(reference));
                if (nu == 0)
                    changed = true;
            }

            // The owner is marked once per call, and only if at least one reference was new.
            if (changed)
                _traceChanges(ctx, owner);

            Log.writeOk(LogLevel.Information, methodName);
        }
        finally
        {
            _disconnectDb();
        }
    }

    /// <summary> </summary>
    public void removeReferences(IModelContext ctx, Instance owner, Model.ModelMember reference, Instance[] referents)
    {
        try
        {
            string methodName = String.Format("Remove references from instance {0} member={1}", owner, reference);
            Log.writeStart(LogLevel.Information, methodName);
            string sql = null;
            foreach (Instance referent in referents)
            {
                Log.write(LogLevel.Information, "Reference to instance {0}", referent);
                // Ids are integers, so they are joined straight into the IN list.
                Str.concat(ref sql, referent.Id.ToString(), ",");
            }

            // An empty referent array runs no statement.
            if (sql != null)
            {
                // The count is taken before the delete so the owner is marked only when something
                // was actually removed.
                int nu = Db.executeInt(String.Format(@"
                    DECLARE @count int;
                    SELECT @count=COUNT(*) FROM [drwifi_reference]
                        WHERE [instanceId] IN ({0}) AND [ownerId]=@0 AND [memberId]=@1;
                    DELETE FROM [drwifi_reference]
                        WHERE [instanceId] IN ({0}) AND [ownerId]=@0 AND [memberId]=@1;
                    SELECT @count;
                ", sql), owner.Id, ctx.DbModel.getMemberId(reference));
                if (nu > 0)
                    _traceChanges(ctx, owner);
            }

            Log.writeOk(LogLevel.Information, methodName);
        }
        finally
        {
            _disconnectDb();
        }
    }

    /// <summary> </summary>
    public void removeAllReferences(IModelContext ctx, Instance owner, Model.ModelMember reference)
    {
        try
        {
            string methodName = String.Format("Remove ALL references from inst {0} member={1}", owner, reference);
            Log.writeStart(LogLevel.Information, methodName);

            // Removes every reference of this member from the owner. The owner is marked only if
            // at least one existed.
            int nu = Db.executeInt(@"
                    DECLARE @count int;
                    SELECT @count=COUNT(*) FROM [drwifi_reference]
                        WHERE [ownerId]=@0 AND [memberId]=@1;
                    DELETE FROM [drwifi_reference]
                        WHERE [ownerId]=@0 AND [memberId]=@1;
                    SELECT @count;
                ", owner.Id, ctx.DbModel.getMemberId(reference));
            if (nu > 0)
                _traceChanges(ctx, owner);

            Log.writeOk(LogLevel.Information, methodName);
        }
        finally
        {
            _disconnectDb();
        }
    }

    #endregion references

    #region attributes

    /// <summary> Get instance node with its all attributes </summary>
    public XPathNavigator getAttributes(IModelContext ctx, int instanceId)
    {
        Attributes attrs = getAttributes(ctx, getInstance(ctx, instanceId));
        return attrs.buildXmlDocument().CreateNavigator();
    }

    /// <summary> Get instance attributes for instance </summary>
    public Attributes getAttributes(IModelContext ctx, Instance instance)
    {
        try
        {
            string sqlSelect = @"SELECT * FROM [{0}] WHERE instanceId = @0";
            sqlSelect = String.Format(sqlSelect, ctx.DbModel.getClassTable(instance.Class));
            using (SqlDataReader rdr = Db.executeReader(sqlSelect, instance.Id))
            {
                // Read is called without checking its result. The Attributes constructor gets the
                // reader in whatever state that leaves it.
                rdr.Read();
                return new Attributes(instance.Class, rdr);
            }
        }
        finally
        {
            _disconnectDb();
        }
    }

    /// <summary> Sets instance attributes specified in the <paramref name="xml"/> parameter
    /// and returns update XML fragment </summary>
    public XPathNavigator updateAttributes(IModelContext ctx, int instanceId, XPathNavigator xml, out bool wasConflict)
    {
        Instance instance = getInstance(ctx, instanceId);
        Attributes attrs = new Attributes(instance.Class, xml);
        Attributes updatedAttrs = updateAttributes(ctx, instance, attrs, true, out wasConflict);
        return updatedAttrs.buildXmlDocument().CreateNavigator();
    }

    /// <summary> Sets instance attributes specified in the <paramref name="attrs"/> parameter
    /// and returns updated attributes </summary>
    private Attributes updateAttributes(IModelContext ctx, Instance instance, Attributes attrs, bool trace, out bool confl)
    {
        try
        {
            // SERIALIZABLE and ROWLOCK hold the row between the version test and the UPDATE, so
            // another session cannot change it in between. {2} is a parameter name, not a value.
            string sqlUpdate = @"			
			        SELECT * FROM [{0}] WITH(SERIALIZABLE, ROWLOCK)
                        WHERE instanceId=@0 AND [rowversion]=CAST({2} AS [rowversion]);

			        DECLARE @count INT;
			        SELECT @count = @@ROWCOUNT;
			        IF (@count>0)	
				        UPDATE [{0}] SET {1} WHERE instanceId=@0;
                    SELECT @count AS success;
			        EXECUTE(N'SELECT instanceId as Id,
						        * FROM [{0}] g WHERE instanceId=' + @0);";
            string sqlUpdateWithoutRowversion = @"			
				    UPDATE [{0}] SET {1} WHERE instanceId=@0;
                    SELECT 1 as success;
				    SELECT instanceId as Id, * FROM [{0}] g WHERE instanceId=@0;";

            string methodName = String.Format("Update attributes for instance {0}", instance);
            Log.writeStart(LogLevel.Management, methodName);
            confl = false;

            // Attributes of a base class are accepted for an instance of a derived class. Their
            // class is switched to the instance class so the SET clause targets the instance's
            // table. Attributes of an unrelated class throw.
            if (!attrs.Class.IsInstanceOfClass(instance.Class.Name))
            {
                // we can update instance from the subclass
                if (instance.Class.IsInstanceOfClass(attrs.Class.Name))
                {
                    attrs.m_class = instance.Class;
                }
                else
                {
                    throw new FatalException(
                        "Instance of class '{0}' can not be updated with attributes of class {1}",
                        instance.Class,
                        attrs.Class);
                }
            }
            // onPostSave runs before any SQL. Changes it makes to attrs are part of the SET clause
            // built next.
            ctx.ModelMethods.onPostSave(new CfgContext(ctx, this), instance, attrs);

            // Build the parameters collection
            ArrayList sqlParams = new ArrayList();
            sqlParams.Add(instance.Id);

            string sqlUpd = attrs.buildSqlSetClause(sqlParams);
            // An empty SET clause means nothing is written. No trace happens, instance.m_attrs is
            // left as it was, and the caller's own attrs object is returned.
            if (!Str.isEmpty(sqlUpd))
            {
                string tblName = ctx.DbModel.getClassTable(instance.Class);
                bool updateWithoutCheckVersion = attrs.Rowversion == null;
                string rowversionParam = null;
                if (!updateWithoutCheckVersion)
                {
                    // The placeholder number is the list position the value is about to take. For
                    // example, with the instance id at @0 and two SET values at @1 and @2, the
                    // rowversion becomes @3. That only holds if buildSqlSetClause has already
                    // added its values.
                    rowversionParam = "@" + sqlParams.Count;
                    sqlParams.Add(_parseRowversion(attrs.Rowversion));
                }
                string sql = updateWithoutCheckVersion
                    ? String.Format(sqlUpdateWithoutRowversion, tblName, sqlUpd)
                    : String.Format(sqlUpdate, tblName, sqlUpd, rowversionParam);

                Attributes updAttrs = null;
                // check if is multi results operation,
                // because when rowversion is updated the first select is "update rowversion" 
                using (SqlDataReader rdr = Db.executeReader(sql, sqlParams.ToArray()))
                {
                    // With a rowversion check, the batch first returns the locked SELECT used for
                    // the version test. That result set is skipped so the reader is on the
                    // "success" row. The unchecked batch has no such SELECT.
                    if (!updateWithoutCheckVersion)
                        rdr.NextResult();

                    rdr.Read();
                    // success is the row count of the versioned SELECT. 0 means the stored
                    // rowversion no longer matches the caller's, so the UPDATE was not run. The
                    // unchecked batch always reports 1.
                    confl = rdr.GetInt32(rdr.GetOrdinal("success")) == 0;
                    if (confl) // evaluation before instance reading
                        Log.write(LogLevel.Management, "Update conflicts with another one");

                    // The last result set is always the current row, even after a conflict. The
                    // caller then gets the values that are stored now, not the ones it tried to
                    // write.
                    rdr.NextResult();
                    rdr.Read();
                    updAttrs = new Attributes(instance.Class, rdr);
                }

                // Only an update that was actually applied marks the instance and its owners as
                // changed.
                if (!confl)
                {
                    // if instance is not updated this will not produce any harm
                    if (trace)
                        _traceChanges(ctx, instance);
                }

                Log.writeOk(LogLevel.Management, methodName);

                // Keeps the instance's cached attributes in line with the row just read back,
                // including after a conflict.
                instance.m_attrs = updAttrs;

                // Return of updated attributes structure
                return updAttrs;
            }

            Log.writeOk(LogLevel.Management, methodName);

            // Return of source attributes
            return attrs;
        }
        finally
        {
            _disconnectDb();
        }
    }


    /// <summary> Convert a rowversion value (hex "0x..." or integer) into a query parameter value </summary>
    private static object _parseRowversion(object rowversion)
    {
        // Accepts either a "0x" hex string, returned as bytes, or an integer, returned as a long.
        // Anything else throws FatalException.
        string s = Convert.ToString(rowversion, System.Globalization.CultureInfo.InvariantCulture).Trim();
        if (s.StartsWith("0x", StringComparison.OrdinalIgnoreCase))
        {
            string hex = s.Substring(2);
            // An odd digit count gets a leading zero. For example, "0xABC" becomes "0ABC", which
            // gives the two bytes 0x0A and 0xBC.
            if (hex.Length % 2 != 0)
                hex = "0" + hex;
            byte[] bytes = new byte[hex.Length / 2];
            for (int i = 0; i < bytes.Length; i++)
            {
                // Checked before byte.Parse so a bad digit reports the whole rowversion text
                // instead of a FormatException.
                if (!Uri.IsHexDigit(hex[2 * i]) || !Uri.IsHexDigit(hex[2 * i + 1]))
                    throw new FatalException("Invalid rowversion value '{0}'", s);
                bytes[i] = byte.Parse(hex.Substring(2 * i, 2), System.Globalization.NumberStyles.HexNumber,
                    System.Globalization.CultureInfo.InvariantCulture);
            }
            return bytes;
        }
        long value;
        if (long.TryParse(s, System.Globalization.NumberStyles.Integer,
            System.Globalization.CultureInfo.InvariantCulture, out value))
            return value;
        throw new FatalException("Invalid rowversion value '{0}'", s);
    }

    /// <summary>
    /// Sets instance attributes specified in the <paramref name="attrs"/> parameter
    /// and returns updated attributes
    /// This variation traces updates - discoveries will be called for referenced instances
    /// such as AccessPoint for WiFiCient
    /// </summary>
    public Attributes updateAttributes(IModelContext ctx, Instance instance, Attributes attrs, out bool wasConflict)
    {
        return updateAttributes(ctx, instance, attrs, true, out wasConflict);
    }

    /// <summary>
    /// Sets instance attributes specified in the {@code attrs} parameter
    /// and returns updated attributes
    /// This variation DOESN'T trace updates. Discoveries will NOT be called.
    /// For trace updates @see updateAttributes
    /// </summary>
    public Attributes updateAttributesSilent(IModelContext ctx, Instance instance, Attributes attrs, out bool wasConflict)
    {
        return updateAttributes(ctx, instance, attrs, false, out wasConflict);
    }
    #endregion attributes

    #region replication
    /// <summary>Export part of current configuration to file</summary>
    public void export(IModelContext ctx, int instanceId, XmlWriter writer, IExportBlocker blocker)
    {
        try
        {
            int methodId = Log.writeStartEx(LogLevel.Management,
                "Export configuration to XML from iid={0}",
                instanceId);

            // A null blocker is replaced by one that blocks nothing.
            if (blocker == null)
                blocker = new NullExportBlocker();

            // Export instance with children
            Instance instance = getInstance(ctx, instanceId);

            writer.WriteStartDocument();
            writer.WriteStartElement("configuration");
            // The timestamp comes from the export start instance, not necessarily the root.
            writer.WriteAttributeString("timestamp", instance.Timestamp);

            writer.WriteStartElement("model");
            writer.WriteAttributeString("product", ctx.Model.ProductName);
            // The model version is written so an import can tell which model the file was written
            // with.
            writer.WriteAttributeString("version", ctx.Model.ModelVersion.ToString());
            writer.WriteEndElement();

            _exportInstance(ctx, writer, instance, blocker);

            writer.WriteEndElement();
            writer.WriteEndDocument();
            writer.Flush();

            Log.writeOk(methodId,
                LogLevel.Management,
                "Export configuration to XML from iid={0}",
                instanceId);
        }
        finally
        {
            _disconnectDb();
        }
    }

    /// <summary>Export only one instance from current configuration to file</summary>
    private void _exportInstance(IModelContext ctx, XmlWriter writer, Instance instance,
        IExportBlocker blocker)
    {
        // Check if instance exporting is restricting
        if (blocker.block(instance))
            return;

        instance.startWriteToXml(writer);

        // Collect all possible members in this class
        foreach (Model.ModelMember member in instance.Class.AllMembers)
        {
            // Search for instances by structure member
            if (Belronor.WiFiOwl.Utils.Model.isCfgMember(member) && !member.notForReplication)
            {
                Instance[] instances = getMemberInstances(ctx, instance, member);
                if (instances.Length > 0)
                {
                    writer.WriteStartElement("member");
                    writer.WriteAttributeString("name", member.Name);

                    foreach (Instance inst in instances)
                    {
                        _exportInstance(ctx, writer, inst, blocker);
                    }

                    writer.WriteEndElement();
                }
            }
                // Search for references by reference member
            else if (Belronor.WiFiOwl.Utils.Model.isCfgReference(member))
            {
                Instance[] referents = getMemberInstances(ctx, instance, member);
                if (referents.Length > 0)
                {
                    writer.WriteStartElement("reference");
                    writer.WriteAttributeString("name", member.Name);

                    foreach (Instance referent in referents)
                    {
                        writer.WriteStartElement("referent");
                        // References are written as instance Guids. On import they are looked up
                        // by Guid in the database.
                        writer.WriteString(referent.Guid.ToString());
                        writer.WriteEndElement();
                    }

                    writer.WriteEndElement();
                }
            }
        }

        // Write attributes of instance
        Attributes attrs = getAttributes(ctx, instance);
        attrs.serializeToXml(writer);

        instance.endWriteToXml(writer);
    }


    /// <summary>
    /// Import a whole configuration to database
    /// </summary>
    public void import(IModelContext ctx, XmlNode instNode, IImportCallback callback)
    {
        try
        {
            int methodId = Log.writeStartEx(LogLevel.Management, "Import whole configuration from XML");

            if (callback != null)
                callback.preProcessInstanceNode(instNode);

            // The class is taken from the XML node. Defaults fill in attributes that are not
            // given.
            Attributes attrs = new Attributes(ctx.Model, instNode);
            Instance newInst = addRootInstance(ctx, attrs);
            if (callback != null)
                callback.startProcessInstance(instNode, newInst);

            _importMembers(ctx, newInst, instNode, callback);

            if (callback != null)
                callback.finishProcessInstance(instNode, newInst);

            Log.writeOk(methodId, LogLevel.Management, "Import whole configuration from XML");
        }
        finally
        {
            _disconnectDb();
        }
    }

    /// <summary>
    /// Import members of owner instance with iid={owner} and owned in 'member'
    /// </summary>
    /// <param name="instNode">contains list of instance children</param>
    public void import(IModelContext ctx, XmlNode instNode, Model.ModelMember member, Instance owner,
        IImportCallback callback)
    {
        try
        {
            string methodName = string.Format("Import members '{0}' to iid={1}", member, owner.Id);
            Log.writeStart(LogLevel.Information, methodName);

            if (callback != null)
                callback.preProcessInstanceNode(instNode);

            Attributes attrs = new Attributes(ctx.Model, instNode);
            Instance newInst = addMemberInstance(ctx, owner, member, attrs.Class, attrs);
            // The discovery time is parsed with the invariant culture, so the file format does not
            // depend on server locale.
            if (instNode.Attributes["discovery-time"] != null)
            {
                DateTime dt = Convert.ToDateTime(instNode.Attributes["discovery-time"].Value,
                    System.Globalization.CultureInfo.InvariantCulture);
                _addFakeMeasurement(ctx, newInst, dt);
            }

            if (callback != null)
                callback.startProcessInstance(instNode, newInst);

            _importMembers(ctx, newInst, instNode, callback);

            if (callback != null)
                callback.finishProcessInstance(instNode, newInst);

            Log.writeOk(LogLevel.Information, methodName);
        }
        finally
        {
            _disconnectDb();
        }
    }

    /// <summary> Process import instance members and references </summary>
    private void _importMembers(IModelContext ctx, Instance newInst, XmlNode instNode, IImportCallback callback)
    {
        // Import member list
        foreach (XmlNode memberNode in instNode.SelectNodes("member"))
        {
            // Read the member node
            Model.ModelMember member = newInst.Class.AllMembers[memberNode.Attributes["name"].Value];
            if (callback != null)
                callback.startProcessMember(memberNode, member);

            // Children are created before this instance's references are added. That order lets a
            // reference point to an instance created earlier in the same import.
            foreach (XmlNode childInstNode in memberNode.SelectNodes("instance"))
            {
                // Create instance
                import(ctx, childInstNode, member, newInst, callback);
            }

            if (callback != null)
                callback.finishProcessMember(memberNode, member);
        }
        // Import reference list
        foreach (XmlNode refNode in instNode.SelectNodes("reference"))
        {
            // Read the member node
            Model.ModelMember reference = newInst.Class.AllMembers[refNode.Attributes["name"].Value];

            XmlNodeList referents = refNode.SelectNodes("referent");
            Instance[] referred = new Instance[referents.Count];
            int index = 0;
            foreach (XmlNode referent in referents)
            {
                // Add references
                Guid loId = new Guid(referent.InnerText);
                // getInstance returns null for an unknown Guid or for a hidden instance.
                referred[index] = getInstance(ctx, loId);
                if (referred[index] != null)
                    ++index;
            }
            Array.Resize(ref referred, index);
            addReferences(ctx, newInst, reference, referred);
        }
    }

    #endregion replication

    #region modelMigration

    /// <summary>
    /// Migrate the configuration from previous loaded, current model versions.
    /// </summary>
    public void migrate(IModelContext ctx, DbApi.ModelInfo oldModel, IModelMigrationCallback callback)
    {
        try
        {
            using (DbApi.Database db = new DbApi.Database())

            {
                // The migration needs one connection across many calls. _setDb marks it as
                // external, so _disconnectDb and Dispose leave it alone.
                db.AutoDisconnect = false;
                _setDb(db);
                MigrationProcess migr = new MigrationProcess(new CfgContext(ctx, this), db, oldModel);
                migr.execute(callback);
            }
        }
        finally
        {
            _disconnectDb();
            if (m_useExternDb)
            {
                m_db = null;
                m_useExternDb = false;
            }
        }
    }
    #endregion


    #region utilities

    /// <summary>
    /// Change update timestamping when instance is changed.
    /// </summary>
    private void _traceChanges(IModelContext ctx, Instance inst)
    {
        string methodName = String.Format("Trace changes from inst {0}", inst);
        Log.writeStart(LogLevel.Information, methodName);
        Instance curr = inst;

        // Change timestamp for only very first instance, because
        // the children member instances don't update parent timestamp
        while (true)
        {
            // Instance has timestamp or is root
            // This is all what we are searching for
            if (curr.Class.HasTimestamp || curr.IsRoot)
            {
                Log.write(LogLevel.Information, "Change timestamp for iid={0}", curr.Id);
                // The column is written back unchanged. The row update itself is the change;
                // nothing in this statement sets a new value.
                Db.executeNonQuery(@"UPDATE [drwifi_instance] SET agential=agential WHERE id=@0", curr.Id);
                Log.writeOk(LogLevel.Information, methodName);
                break;
            }
            // Update timestamp only for members
            if (curr.Member.notForReplication || curr.Member.DefinitionType != Model.MemberDefinitionType.StructElement)
            {
                // reference instances are not visible
                Log.writeOk(LogLevel.Information, methodName);
                break;
            }

            // The next step reads the owner through getInstance, so the monitored-devices filter
            // applies to it too.
            curr = getInstance(ctx, curr.OwnerId);
            if (curr == null)
            {
                // hidden owners are not traced
                Log.writeOk(LogLevel.Information, methodName);
                break;
            }
        }
    }

    /// <summary></summary>
    private void _disconnectDb()
    {
        // An external Database is owned by whoever supplied it and is never disconnected here.
        if (m_db != null && !m_useExternDb) m_db.disconnect();
    }

    /// <summary>
    /// This object is not database broker - brokers are contained in database connection components,
    /// define lifetime for the database connections and resolves data access conflicts.
    /// </summary>
    protected override void Dispose(bool disposing)
    {
        base.Dispose(disposing);
        if (!m_useExternDb && m_db != null) m_db.Dispose();
        m_db = null;
    }

    /// <summary> Set custom database broker </summary>
    private void _setDb(Belronor.WiFiOwl.DbApi.Database db)
    {
        // A Database created here is disposed before it is replaced. An external one is left to
        // its owner.
        if (!m_useExternDb && m_db != null)
        {
            m_db.Dispose();
        }
        m_db = db;
        m_useExternDb = true;
    }

    /// <summary> Return database broker component </summary>
    public Belronor.WiFiOwl.DbApi.Database Db
    {
        get
        {
            // A Database is created on first use. It counts as owned by this object, so
            // _disconnectDb and Dispose handle it.
            if (m_db == null)
            {
                m_db = new Belronor.WiFiOwl.DbApi.Database();
                m_useExternDb = false;
            }
            return m_db;
        }
    }

    /// <summary> Add a fake measurement for show table data </summary>
    private void _addFakeMeasurement(IModelContext ctx, Instance inst, DateTime dt)
    {
        // AccessPoint gets a Status value of 1, and WiFiClient gets an association cardinality of
        // 0. Both are stamped with the discovery time. Other classes get nothing.
        if (inst.Class.IsInstanceOfClass("AccessPoint"))
            _addMeasurement(ctx, inst, inst.Class.AllMembers["Status"], dt, 1);
        else if (inst.Class.IsInstanceOfClass("WiFiClient"))
            _addMeasurement(ctx, inst, inst.Class.AllMembers["AssociationList$Cardinality"], dt, 0);
    }

    /// <summary> Add a fake measurement for show table data </summary>
    private void _addMeasurement(IModelContext ctx, Instance inst, Model.ModelMember mem, DateTime timestamp, Object val)
    {
        string sql = @"
                INSERT INTO [drwifi_{0}] (instanceId, attributeId, timestamp, value)
                    VALUES(@0, @1, @2, @3)";
        // The table suffix depends on the member's type, as in getInstanceCollectableAttribute.
        Db.executeNonQuery(String.Format(sql, Belronor.WiFiOwl.Utils.Model.getTableSuffix(mem)),
            inst.Id, ctx.DbModel.getMemberId(mem), timestamp, val);
    }

    #endregion

    /// <summary>
    /// Remove non xml characters from the string.
    /// </summary>
    /// <param name="s">The string from which the charactes are to be removed.</param>
    /// <returns>String without non xml chars.</returns>
    internal static String _removeNonXml(String s)
    {
        // Each entry is a one-character string, so Replace removes every occurrence of that
        // character.
        foreach (String ss in _NonXmlChars)
            s = s.Replace(ss, "");
        return s;
    }

    /// <summary>
    /// The array of invalid xml chars.
    /// </summary>
    private static String[] _NonXmlChars
    {
        get
        {
            if (s_nonXmlChars == null)
            {
                ArrayList res = new ArrayList();
                // Codes 0 to 31, minus tab, line feed and carriage return, leave 29 control
                // characters to strip. The list is built once and cached.
                for (int i = 0; i < 32; i++)
                    res.Add(Convert.ToChar(i));
                res.Remove('\t');
                res.Remove('\n');
                res.Remove('\r');
                s_nonXmlChars = new String[res.Count];
                for (int i = 0; i < res.Count; i++)
                    s_nonXmlChars[i] = res[i].ToString();
            }
            return s_nonXmlChars;
        }
    }
}
}
