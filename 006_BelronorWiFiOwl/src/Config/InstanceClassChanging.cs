/*
 * Changes an instance's class in place by walking the class hierarchy from its current class to
 * the new one. HierarchyPath finds the route as a list of strokes, each moving up to a base class
 * or down to an heir. execute replays consecutive pairs of strokes through
 * ChangeClassMoveCallback, which removes role rows and role members on each upward step and adds a
 * role row on each downward step. Only after every stroke succeeds is classId updated, first in
 * the database and then in memory.
 */
using System;
using System.Collections;
using System.Data.SqlClient;
using Belronor.WiFiOwl.Model;
using Belronor.WiFiOwl.DbApi;

namespace Belronor.WiFiOwl.Config {

    class InstanceClassChanging {

        private enum StrokeType { toBase, toDerived, finish }

        private interface IMoveCallback {
            void processStroke(ModelClass from, ModelClass to, StrokeType type);
        }

        /// <summary>
        /// Example: A derives from B, B from C, and D is another heir of C. Changing A to D yields
        /// strokes A toBase, B toBase, C toDerived, D finish, so the callback receives
        /// (A,B,toBase), (B,C,toBase) and (C,D,toDerived). Changing to the same class gives only a
        /// finish stroke, so no callback runs and only the UPDATE executes.
        /// </summary>
        public static void execute(IModelContext ctx, Configuration cfg, Instance instance, ModelClass newClass, Database db) {
            HierarchyPath path = new HierarchyPath(instance.Class, newClass);
            // An empty path means newClass cannot be reached from the current class through base
            // and heir links.
            if (path.isEmpty)
                throw new Exception(string.Format("Bad class changing request: {0} to {1}", instance.Class.Name, newClass.Name));
            
            CfgContext icache = new CfgContext(ctx, cfg);

            path.move(new ChangeClassMoveCallback(instance, icache, db));
            const string EXEC = "UPDATE [drwifi_instance] SET classId=@0 WHERE id=@1";
            db.executeNonQuery(EXEC, ctx.DbModel.getClassId(newClass), instance.Id);
            instance.m_class = newClass;
        }
        class ChangeClassMoveCallback : IMoveCallback {
            Instance     m_instance;
            Database     m_db;
            ICfgContext  m_ctx;

            public ChangeClassMoveCallback(Instance instance, ICfgContext ctx, Database db) {
                m_instance = instance;
                m_db = db;
                m_ctx = ctx;
            }
            #region IMoveCallback Members

            public void processStroke(ModelClass from, ModelClass to, StrokeType type) {
                switch (type) {
                    // When leaving from for its base, its role row is deleted and every instance
                    // held by its non-primitive role members is removed.
                    case StrokeType.toBase:

                        //delete from role table
                        string EXEC = "DELETE FROM [{0}] WHERE instanceId=@0";
                        m_db.executeNonQuery(string.Format(EXEC, m_ctx.DbModel.getClassRoleTable(from)), m_instance.Id);

                        //destroy roled members
                        foreach (ModelMember member in from.ClassMembers) {
                            if (member.DefinitionType == MemberDefinitionType.role && !member.IsPrimitive) {
                                foreach (Instance childInst in m_ctx.Cfg.getMemberInstances(m_ctx, m_instance, member)) {
                                    m_ctx.Cfg.removeInstance(m_ctx, childInst);
                                }
                            }
                        }

                        break;
                    // When entering to from its base, a role row keyed by the instance id is added
                    // to to's role table.
                    case StrokeType.toDerived:

                        //insert to role table
                        string strEXEC = "INSERT INTO [{0}] (instanceId) VALUES(@0)";
                        strEXEC = string.Format(strEXEC, m_ctx.DbModel.getClassRoleTable(to));
                        SqlCommand comm = m_db.createCommandEx(strEXEC, m_instance.Id);
                        comm.ExecuteNonQuery();

                        break;
                    // finish is only ever the last stroke, which move never passes as from, so
                    // this branch is reached only for other values.
                    default:
                        throw new Exception("Bad Stroke type");
                }
            }

            #endregion
        }




        class HierarchyPath {

            private struct Stroke {
                public ModelClass fromClass;
                public StrokeType type;
            }
            private ArrayList m_strokes = new ArrayList();

            public HierarchyPath(ModelClass startClass, ModelClass finishClass) {
                find(null, startClass, finishClass);
            }

            public bool isEmpty { get { return m_strokes.Count==0; } }

            public void move(IMoveCallback callback) {
                // Stops one short of the end because each call pairs stroke i with the class of
                // stroke i+1.
                for (int i = 0; i < m_strokes.Count - 1; i++) {
                    Stroke from = (Stroke)m_strokes[i];
                    Stroke to = (Stroke)m_strokes[i + 1];
                    callback.processStroke(from.fromClass, to.fromClass, from.type);
                }
            }

            /// <summary>
            /// Depth-first search over base and heir links that never steps straight back to
            /// previousClass, which keeps it from bouncing between neighbours. Strokes are inserted
            /// at the front as the recursion unwinds, so the list runs from startClass to toSearch.
            /// Classes are matched by name.
            /// </summary>
            private bool find(ModelClass previousClass, ModelClass thisClass, ModelClass toSearch) {
                if (thisClass.Name == toSearch.Name) {
                    Stroke s = new Stroke();
                    s.fromClass = thisClass;
                    s.type = StrokeType.finish;
                    m_strokes.Insert(0, s);
                    return true;
                }

                string previousClassName = previousClass == null ? null : previousClass.Name;

                ModelClass baseClass = thisClass.BaseClass;
                if (baseClass != null && baseClass.Name != previousClassName)
                    if (find(thisClass, baseClass, toSearch)) {
                        Stroke s = new Stroke();
                        s.fromClass = thisClass;
                        s.type = StrokeType.toBase;
                        m_strokes.Insert(0, s);
                        return true;
                    }

                foreach(ModelClass heir in thisClass.Heirs) {
                    if (heir.Name != previousClassName) {
                        if (find(thisClass, heir, toSearch)) {
                            Stroke s = new Stroke();
                            s.fromClass = thisClass;
                            s.type = StrokeType.toDerived;
                            m_strokes.Insert(0, s);
                            return true;
                        }
                    }

                }

                return false;
            }

        }


    }
}
