/*
 * Builds an in-memory product model from the XML file wifi-model.xml, found under the web
 * application's bin folder or the process base directory. The constructor runs initialize and then
 * initializeExtra, and turns any failure into a FatalException. initialize streams the file with
 * XmlTextReader and sends each node to the element, text, comment or end-element handler. These
 * handlers share cursor fields (current class, member, command, action, index, relation) and a
 * stack of open element names that tells them which parent a node belongs to. After parsing,
 * initializeExtra links classes to their parents, heirs and tools, and walks the tree from the
 * root object to pass down gathering intervals.
 */
using System.Xml;
using System;
using System.Collections;
using Belronor.WiFiOwl.CommonTools;
using System.Text.RegularExpressions;

namespace Belronor.WiFiOwl.Model
{
	/// <summary>
	/// Represents a class of members of the model.
	/// </summary>
	public class ModelProduct
	{
	#region Initiation
		/// <summary>
		/// Loading happens entirely in the constructor, and the order matters: initializeExtra
		/// walks modelClasses and RootObject, which only initialize fills. Every exception,
		/// including the ApplicationException parse errors, is wrapped in a FatalException. The
		/// success log line is reached only when both steps complete.
		/// </summary>
		public ModelProduct()
		{
            int entryNumber;
            try
            {
                Log.writeStart(out entryNumber, LogLevel.info, "Model main loading");

                this.initialize();

                Log.write(LogLevel.info, "Model extra processing");
                this.initializeExtra();
            }
            catch(Exception e)
            {
                throw new FatalException(e, "Model loading failed");
            }
			Log.writeOk(entryNumber, LogLevel.info, "Model succeeded. {0} classes, {1} members loaded.", classesCount, membersCount);
		}
	#endregion

	#region XML Initialize
		/// <summary>
		/// Counts the "class" and "member" elements read from the file; the $Cardinality and
		/// $ClassName members added when a class closes are not counted.
		/// </summary>
		private int classesCount;
		private int membersCount;
		/// <summary>
		/// Holds the text of the last XML comment containing "$Id"; a later such comment replaces
		/// an earlier one.
		/// </summary>
		private string cvsId;

		/// <summary>
		/// The reader is only valid while initialize runs, which closes it in its finally block.
		/// </summary>
		private XmlTextReader reader		= null;
		/// <summary>
		/// Class currently being filled. It stays set after its end tag until the next "class"
		/// element replaces it.
		/// </summary>
		private ModelClass modelObject		= null;
		/// <summary>
		/// Member (or root object) that member-level elements apply to. It is never reset at a
		/// member's end tag, so it keeps pointing at the last member read.
		/// </summary>
		private ModelMember modelMember		= null;
		/// <summary>
		/// Names of the open elements from the document root down, indexed by reader depth.
		/// stack[Count-1] is the current element and stack[Count-2] its parent, which lets handlers
		/// choose a target by context.
		/// </summary>
		private ArrayList stack				= new ArrayList();
		private ModelClass.descriptionItem	    currentDescriptionItem	= null;
		private ModelClass.descriptionItem	    currentDisplayAsItem	= null;
		private ArrayCommand				currentCommand			= null;
        private Action currentAction				    = null;
        private Index currentIndex				    = null;
		private RelationDefinition			currentRelationDefinition = null;

		private ModelClassesCollection modelClasses	= null;
		public	 ModelClassesCollection ModelClasses{get{ return modelClasses;}}
		private string productName					= null;
		public	 string ProductName						{get{ return productName;}}
		private System.Version modelVersion			= null;
		public	 System.Version ModelVersion			{get{ return modelVersion;}}
		private ModelMember rootObject				= null;
		public	 ModelMember RootObject					{get{ return rootObject;}}

		/// <summary>
		/// Makes one pass over the file and dispatches each node to a handler. Node kinds the model
		/// must not contain (CDATA, processing instructions, document type, entity references)
		/// abort loading with an ApplicationException.
		/// </summary>
		private void initialize()
		{
            modelClasses = new ModelClassesCollection();

            try
            {
                // A null XmlResolver keeps the reader from fetching external DTDs or entities
                // while parsing.
                reader = new XmlTextReader(this.ModelFilePath);
                reader.XmlResolver = null;
                // all white space is skipped keeping white space breaks text "sameParent\r\nField1" in reading contents
                reader.WhitespaceHandling = WhitespaceHandling.None;
                while(reader.Read())
                {
                    switch(reader.NodeType)
                    {
                        case XmlNodeType.Element: // The node is an element.			
                            readXmlElement();
                            break;
                        case XmlNodeType.Text: //Text node
                            readXmlText();
                            break;
                        case XmlNodeType.CDATA:
                            throw new ApplicationException("A fatal error occured while reading a model: unexpected node of type CDATA is encountered");
                        case XmlNodeType.ProcessingInstruction:
                            throw new ApplicationException("A fatal error occured while reading a model: unexpected node of type ProcessingInstruction is encountered");
                        case XmlNodeType.Comment: //Comment.
                            readXmlComment();
                            break;
                        case XmlNodeType.Document:
                            throw new ApplicationException("A fatal error occured while reading a model: unexpected node of type Document is encountered");
                        case XmlNodeType.DocumentType:
                            throw new ApplicationException("A fatal error occured while reading a model: unexpected node of type DocumentType is encountered");
                        case XmlNodeType.EntityReference:
                            throw new ApplicationException("A fatal error occured while reading a model: unexpected node of type EntityReference is encountered");
                        case XmlNodeType.EndElement: //Display end of element.
                            readXmlEndElement();
                            break;
                        case XmlNodeType.EndEntity:
                            break;
                        default:
                            break;
                    }
                }
            }
            catch(Exception e)
            {
                // Rethrows so the constructor's catch can wrap the error in a FatalException.
                throw e;
            }
            catch
            {
                ApplicationException e = new ApplicationException("A fatal error occured while reading a model");
                throw e;
            }
            finally
            {
                // The reader is closed on both success and failure.
                if (null != reader)
                    reader.Close();
            }
        }

        /// <summary>
        /// Keeps the comment text only if it contains "$Id"; all other comments are ignored.
        /// </summary>
        private void readXmlComment()
        {
            if(-1 != reader.Value.IndexOf("$Id"))
            {
                cvsId = reader.Value;
            }
        }

		#region ReadXmlElement
		/// <summary>
		/// Handles a start tag: it fixes the context stack, then reads the element's attributes
		/// into the cursor object that the element name selects. Many cases require an earlier
		/// element to have set up that object.
		/// </summary>
		private void readXmlElement()
		{
			string name;

            // Empty elements such as <isArray/> raise no EndElement node, so their names can
            // remain on the stack. Trimming to reader.Depth (0 for the document element) removes
            // them. For example, [model, class, member, isArray] at depth 3 becomes [model, class,
            // member] before the next sibling is pushed.
            while(stack.Count > reader.Depth)
                stack.RemoveAt(stack.Count-1);

			stack.Add(reader.Name);
			name = reader.Name;
            switch(name)
            {

                // product and version are read from attributes. Version's constructor throws on a
                // malformed string.
                case "model":
			        if(reader.HasAttributes)
			        {
						while (reader.MoveToNextAttribute()) // Read the attributes.
						{
							if("product" == reader.Name)
							{
								productName = reader.Value;
							}
							else if("version" == reader.Name)
							{
								modelVersion = new Version(reader.Value);
								Log.write(LogLevel.info, "Model version: {0}", modelVersion);
							}
						} // while(reader.MoveToNextAttribute())
			        }	
			        else
			        {
				        // Only an element with no attributes at all is rejected. A model element
				        // that has only a product attribute leaves modelVersion null.
				        throw new ApplicationException("An error occured while reading a model: model has no version.");
			        }
			        break;
		        case "rootObject":
					// The root object is a member with no owning class. It is always configurable
					// and must name its class in the "class" attribute.
					rootObject = new ModelMember (this, null);
					modelMember = rootObject;
					modelMember.name = "rootObject";
					rootObject.definitionType = MemberDefinitionType.dtConfigurable;

			        while(reader.MoveToNextAttribute())
			        {
						if("class" == reader.Name)
						{
							modelMember.className = reader.Value;
						}
						else if("explanation" == reader.Name)
						{
							modelMember.explanation = reader.Value;
						}
				    }

			        if(null == modelMember.className) 
			        {
				        throw new ApplicationException(string.Format("An error occured while reading a model: rootObject has no class name."));
			        }

			        break;
		        // Creates a class, requires a name, gives it empty member and lookup collections,
		        // and registers it. Later "member" elements attach to it through modelObject.
		        case "class":
		            ++classesCount;
					modelObject = new ModelClass(this);
			        while(reader.MoveToNextAttribute())
			        {
						if("name" == reader.Name)
						{
							modelObject.name = reader.Value;
						}
						else if("base" == reader.Name)
						{
							modelObject.baseClass = String.Copy(reader.Value);
							if(null == modelObject.baseClass)
							{
								throw new ApplicationException(string.Format("An error occured while reading a model: class {0} has a base, but it couldn't be found", modelObject.name));
							}
						}
						else if("icon" == reader.Name)
						{
							modelObject.icon = reader.Value;
						}
						else if("tips" == reader.Name)
						{
							modelObject.tips = reader.Value;
						}
				    }

			        if(null == modelObject.name) 
			        {
				        throw new ApplicationException(string.Format("An error occured while reading a model: class has no name."));
			        }

					modelObject.classMembers = new ModelMembersCollection();
					modelObject.displayAsMembers = new ModelCollection();
					modelObject.descriptionMembers = new ModelCollection();
					modelObject.heirs = new ModelCollection();
					modelObject.uniqueMembers = new ModelCollection();
					modelObject.indexes = new ModelCollection();
                    this.modelClasses.add(modelObject);
                    break;
		        // modelObject is non-null once any class has been read, so this check only rejects
		        // a member that appears before the first class.
		        case "member":
		            ++membersCount;
					if(null == modelObject)
					{
						throw new ApplicationException(string.Format("An error occured while reading a model: member doesn't belong to any class."));
					}
					modelMember = new ModelMember(this, modelObject);
					while(reader.MoveToNextAttribute())
			        {
						if("name" == reader.Name)
						{
							modelMember.name = reader.Value;
						}
						else if("icon" == reader.Name)
						{
							modelMember.icon = reader.Value;
						}
						else if("tips" == reader.Name)
						{
							modelMember.tips = reader.Value;
						}
				    }

			        if(null == modelMember.name) 
			        {
                        throw new ApplicationException(string.Format("An error occured while reading a model: class {0} has a member with no name.", modelObject.Name));
			        }

					// The member is attached to the class as soon as its start tag is read; its
					// type and flags are filled in by the child elements that follow.
					modelObject.classMembers.add(modelMember);
                    break;

		        // The type name is stored as className and also mapped to a primitive memberType.
		        // Any name not listed becomes dtComposite and is treated later as the name of a
		        // model class.
		        case "type":
			        while(reader.MoveToNextAttribute())
			        {
				        switch(reader.Name)
				        {
					        case "name":
						        modelMember.className = reader.Value;
						        switch(reader.Value)
						        {
							        case "boolean":
								        modelMember.memberType = Type.dtBoolean;
								        break;
							        case "string":
								        modelMember.memberType = Type.dtString;
								        break;
							        case "int":
								        modelMember.memberType = Type.dtInt;
								        break;
                                    case "smallint":
                                        modelMember.memberType = Type.dtSmallInt;
                                        break;
                                    case "tinyint":
                                        modelMember.memberType = Type.dtTinyInt;
                                        break;
                                    case "bigint":
                                        modelMember.memberType = Type.dtBigInt;
                                        break;
                                    case "double":
                                        modelMember.memberType = Type.dtDouble;
                                        break;
							        case "datetime":
								        modelMember.memberType = Type.dtDateTime;
								        break;
							        case "ip":
								        modelMember.memberType = Type.dtIp;
								        break;
							        case "mac":
								        modelMember.memberType = Type.dtMac;
								        break;
							        case "reference":
								        modelMember.memberType = Type.dtReference;
								        break;
							        default:
								        modelMember.memberType = Type.dtComposite;
								        break;
						        }
						        break;
					        case "units":
						        modelMember.TypeUnits = reader.Value;
						        // continue has the same effect as break here, because the inner
						        // switch is the last statement in the attribute loop.
						        continue;
					        case "format":
                                modelMember.TypeFormatString = reader.Value;
						        break;
				        }
                    }

			        // A member must have a type unless its Base is set. This check runs again at
			        // the member's end tag.
			        if(Type.dtUndefined == modelMember.memberType && null == modelMember.Base)
			        {
				        throw new ApplicationException(string.Format("An error occured while reading a model: class {0} has a member {1} with no type.", modelObject.Name, modelMember.name));
			        }

			        break;
		        case "relation":
					// The relation belongs to the current member and is stored in its relationList
					// only when the relation element closes.
					currentRelationDefinition = new RelationDefinition(this, modelMember);
			        while(reader.MoveToNextAttribute()) // Read the attributes.
			        {
						if("to" == reader.Name)
						{
							currentRelationDefinition.m_className = reader.Value;
						}
				    }

			        if(null == currentRelationDefinition.m_className) 
			        {
				        throw new ApplicationException(string.Format("An error occured while reading a model: class {0} has a member {1} with incorrect relation.", modelObject.Name, modelMember.name));
			        }

			        break;
		            case "reference":
			        while(reader.MoveToNextAttribute())
			        {
						if("toClass" == reader.Name)
						{
							modelMember.referenceToClass = reader.Value;
						}
					}
					break;
		        case "hasTimestamp":
			        modelObject.hasTimestamp = true;
			        break;
		        // Icon and tips given as child elements apply to the current class, not to a
		        // member.
		        case "icon":
			        modelObject.icon = reader.Value;
			        break;
		        case "tips":
			        modelObject.tips = reader.Value;
			        break;
					case "isArray":
						// Each flag element below first requires that some member has been read.
						// Flags limited to configurable or collectable members read the definition
						// type already set, so a definitionType element must come before them
						// inside the member.
						this.throwExceptionNoMember("isArray");
						modelMember.isArray = true;
						break;
					case "isRequired":
						this.throwExceptionNoMember("isRequired");
						if(MemberDefinitionType.dtConfigurable != modelMember.DefinitionType)
						{
							throw new ApplicationException(string.Format("An error occured while reading a model: class {0}, member {1} - isRequired element must apply to Configurable member only.", modelObject.Name, modelMember.name));
						}
						modelMember.isRequired = true;
						break;
					case "isReadOnly":
						this.throwExceptionNoMember("isReadOnly");
						if(MemberDefinitionType.dtConfigurable != modelMember.DefinitionType)
						{
							throw new ApplicationException(string.Format("An error occured while reading a model: class {0}, member {1} - isReadOnly element must apply to Configurable member only.", modelObject.Name, modelMember.name));
						}
						modelMember.isReadOnly = true;
						break;
					case "isNeededForNew":
						this.throwExceptionNoMember("isNeededForNew");
						if(MemberDefinitionType.dtConfigurable != modelMember.DefinitionType)
						{
							throw new ApplicationException(string.Format("An error occured while reading a model: class {0}, member {1} - isNeededForNew element must apply to Configurable member only.", modelObject.Name, modelMember.name));
						}
						modelMember.isNeededForNew = true;
						break;
					case "defaultGatheringInterval":
						this.throwExceptionNoMember("defaultGatheringInterval");
						if(MemberDefinitionType.dtCollectable != modelMember.DefinitionType)
						{
							throw new ApplicationException(string.Format("An error occured while reading a model: defaultGatheringInterval element must apply to Collectable member only."));
						}
						// Every unit is converted to seconds: minutes x60, hours x3600, days
						// x86400. For example, hours="2" gives 7200. If several attributes are
						// given, the last one wins.
						while(reader.MoveToNextAttribute()) // Read the attributes.
				        {
							if("seconds" == reader.Name)
							{
								modelMember.defaulGatheringInterval = Convert.ToInt32(reader.Value);
							}
							else if("minutes" == reader.Name)
							{
								modelMember.defaulGatheringInterval = 60*Convert.ToInt32(reader.Value);
							}
							else if("hours" == reader.Name)
							{
								modelMember.defaulGatheringInterval = 3600*Convert.ToInt32(reader.Value);
							}
							else if("days" == reader.Name)
							{
								modelMember.defaulGatheringInterval = 24*3600*Convert.ToInt32(reader.Value);
							}
				        }
						// A value still at -1 counts as "no time attribute". traverseModelTree
						// uses the same -1 to find intervals it should inherit.
						if(-1 == modelMember.defaulGatheringInterval)
						{
							throw new ApplicationException(string.Format("An error occured while reading a model: defaultGatheringInterval property doesn't have a time attribute."));
						}
						break;
					// The parent element chooses the target. Under builtIn or command a fresh
					// OrderDefinition is attached to the current action's built-in or to the
					// current command; elsewhere the member's existing order is used. The
					// element's text, read in readXmlText, becomes a number for absolute order or
					// a member name for type="after".
					case "order":
						this.throwExceptionNoMember("order");
						OrderDefinition order = null;
						if("builtIn" == (string)stack[stack.Count - 2])
							order = currentAction.builtIn.order = new OrderDefinition();
						else if("command" == (string)stack[stack.Count - 2])
							order = currentCommand.order = new OrderDefinition();
						else order = modelMember.order;
						order.memberOrderType = OrderType.otAbsolute;
						while(reader.MoveToNextAttribute()) // Read the attributes.
				        {
							if("type" == reader.Name && "after" == reader.Value)
							{
								order.memberOrderType = OrderType.otRelative;
							}
						}
						break;
		        // Only the optional format is read here. The member name is the element's text,
		        // and readXmlText adds the item to the class's description or displayAs collection
		        // using that name as the key.
		        case "displayItem":
					if("description" == (string)stack[stack.Count-2])
					{
						currentDescriptionItem = new ModelClass.descriptionItem();
						currentDescriptionItem.format = null;
						while(reader.MoveToNextAttribute()) // Read the attributes.
						{
							if("format" == reader.Name)
							{
								currentDescriptionItem.format = reader.Value;
							}
						}
					}
					else if("displayAs" == (string)stack[stack.Count-2])
					{
						currentDisplayAsItem = new ModelClass.descriptionItem();
						currentDisplayAsItem.format = null;
						while(reader.MoveToNextAttribute()) // Read the attributes.
				        {
							if("format" == reader.Name)
							{
								currentDisplayAsItem.format = reader.Value;
							}
				        }
					}
			        break;
		        // Unrecognised affectsTo or requiredRights values are ignored and leave the
		        // command's defaults unchanged. The command is added to the member's commands when
		        // its end tag is read, keyed by its id.
		        case "command":
					currentCommand = new ArrayCommand();
			        while(reader.MoveToNextAttribute()) // Read the attributes.
			        {
						switch(reader.Name)
						{
							case "type":
								currentCommand.type = reader.Value;
								break;
							case "id":
								currentCommand.id = Convert.ToInt32(reader.Value);
								break;
							case "affectsTo":
								if("vector" == reader.Value)
								{
									currentCommand.affectsToType = AffectsTo.atVector;
								}
								else if("member" == reader.Value)
								{
									currentCommand.affectsToType = AffectsTo.atScalar;
								}
								else if("both" == reader.Value)
								{
									currentCommand.affectsToType = AffectsTo.atBoth;
								}
								break;
							case "requiredRights":
								if("all" == reader.Value)
								{
									currentCommand.rights = Rights.rtAll;
								}
								else if("admin" == reader.Value)
								{
									currentCommand.rights = Rights.rtAdmin;
								}
								break;
							case "tooltip":
								currentCommand.tooltip = reader.Value;
								break;
					    }
				    }
			        break;
		        // Unknown definition types stop loading. This value is what the later isRequired,
		        // height, acceptableInterval and similar checks compare against.
		        case "definitionType":
			        while(reader.MoveToNextAttribute()) // Read the attributes.
			        {
				        if("type" == reader.Name)
				        {
					        if("configurable" == reader.Value)
					        {
						        modelMember.definitionType = MemberDefinitionType.dtConfigurable;
					        }
					        else if("collectable" == reader.Value)
					        {
						        modelMember.definitionType = MemberDefinitionType.dtCollectable;
					        }
					        else if("stateMachine" == reader.Value)
					        {
						        modelMember.definitionType = MemberDefinitionType.dtStateMachine;
					        }
					        else
					        {
						        throw new ApplicationException(string.Format("An error occured while reading a model: class {0} has a member {1} with unknown definitionType.", modelObject.Name, modelMember.name));
					        }
				        }
			        }
			        break;
		        case "configOptions":
			        while(reader.MoveToNextAttribute()) // Read the attributes.
			        {
				        if("format" == reader.Name)
				        {
					        modelMember.format = reader.Value;
				        }
			        }
			        break;
		        case "defaultValue":
			        while(reader.MoveToNextAttribute()) // Read the attributes.
			        {
				        if("type" == reader.Name && "context" == reader.Value)
				        {
					        modelMember.typeOfTheDefault = DefaultValueType.dtContext;
				        }
			        }
			        break;				
		        // Only the units are read here; the number is the element's text. The grandparent
		        // (stack[Count-3]) decides whether the current action's built-in size or the
		        // member's size is filled. A height element without recognised units is rejected.
		        case "height":
			        if(MemberDefinitionType.dtConfigurable != modelMember.DefinitionType)
			        {
				        throw new ApplicationException(string.Format("An error occured while reading a model: class {0}, member {1} - height element must apply to Configurable members only.", modelObject.Name, modelMember.name));
			        }

			        Size size = null;
			        if("builtIn" == (string)stack[stack.Count-3])
			        {
				        size = currentAction.builtIn.size;
			        }
			        else
			        {
				        size = modelMember.size;
			        }

			        while(reader.MoveToNextAttribute()) // Read the attributes.
			        {
				        switch(reader.Name)
				        {
						    case "units":
						        switch(reader.Value)
						        {
							        case "px":
								        size.typeOfHeight = MeasurementUnits.muPixel;
								        break;
							        case "pt":
								        size.typeOfHeight = MeasurementUnits.muPoint;
								        break;
							        case "pc":
								        size.typeOfHeight = MeasurementUnits.muPica;
								        break;
							        case "mm":
								        size.typeOfHeight = MeasurementUnits.muMm;
								        break;
							        case "cm":
								        size.typeOfHeight = MeasurementUnits.muCm;
								        break;
							        case "in":
								        size.typeOfHeight = MeasurementUnits.muInch;
								        break;
							        case "em":
								        size.typeOfHeight = MeasurementUnits.muEm;
								        break;
							        case "ex":
								        size.typeOfHeight = MeasurementUnits.muEx;
								        break;
							        case "%":
								        size.typeOfHeight = MeasurementUnits.muPercentage;
								        break;
						        }
						        break;
				        }
			        }

			        if(MeasurementUnits.muUndefined == size.typeOfHeight)
			        {
				        throw new ApplicationException(string.Format("An error occured while reading a model: class {0}, member {1} - height element has no type.", modelObject.Name, modelMember.name));
			        }
			        break;
		        // Same as height, but for the width units of the same Size object.
		        case "width":
			        if(MemberDefinitionType.dtConfigurable != modelMember.DefinitionType)
			        {
				        throw new ApplicationException(string.Format("An error occured while reading a model: class {0}, member {1} - width element must apply to Configurable members only.", modelObject.Name, modelMember.name));
			        }
			        Size width;
			        if("builtIn" == (string)stack[stack.Count-3])
			        {
				        width = currentAction.builtIn.size;
			        }
			        else
			        {
				        width = modelMember.size;
			        }
			        while(reader.MoveToNextAttribute()) // Read the attributes.
			        {
				        switch(reader.Name)
				        {
					        case "units":
						        switch(reader.Value)
						        {
							        case "px":
								        width.typeOfWidth = MeasurementUnits.muPixel;
								        break;
							        case "pt":
								        width.typeOfWidth = MeasurementUnits.muPoint;
								        break;
							        case "pc":
								        width.typeOfWidth = MeasurementUnits.muPica;
								        break;
							        case "mm":
								        width.typeOfWidth = MeasurementUnits.muMm;
								        break;
							        case "cm":
								        width.typeOfWidth = MeasurementUnits.muCm;
								        break;
							        case "in":
								        width.typeOfWidth = MeasurementUnits.muInch;
								        break;
							        case "em":
								        width.typeOfWidth = MeasurementUnits.muEm;
								        break;
							        case "ex":
								        width.typeOfWidth = MeasurementUnits.muEx;
								        break;
							        case "%":
								        width.typeOfWidth = MeasurementUnits.muPercentage;
								        break;
						        }
						        break;
				        }
			        }
			        if(MeasurementUnits.muUndefined == width.typeOfWidth)
			        {
				        throw new ApplicationException(string.Format("An error occured while reading a model: class {0}, member {1} - width element has no type.", modelObject.Name, modelMember.name));
			        }
			        break;
		        // Only a default inside a select sets the member's default list value; default
		        // elements anywhere else are ignored.
		        case "default":
			        if("select" != (string)stack[stack.Count-2])
			        {
				        break;
			        }
			        while(reader.MoveToNextAttribute()) // Read the attributes.
			        {
				        if("value" == reader.Name)
				        {
					        modelMember.defaultListValue = reader.Value;
				        }
			        }
			        break;
		        // Each case inside a select becomes a list entry keyed by its value, with an
		        // optional display text. The list is created when its first case is read. An
		        // explicit value="" is rejected.
		        case "case":
			        if("select" != (string)stack[stack.Count-2])
			        {
				        break;
			        }
			        if(null == modelMember.listValues)
			        {
				        modelMember.listValues = new ModelCollection();
			        }
			        ListElement newLi = new ListElement();
			        while(reader.MoveToNextAttribute()) // Read the attributes.
			        {
				        if("value" == reader.Name)
				        {
					        newLi.elementValue = reader.Value;
				        }
				        else if("display" == reader.Name)
				        {
					        newLi.elementDisplay = reader.Value;
				        }
			        }
			        if("" == newLi.elementValue)
			        {
				        throw new ApplicationException(string.Format("An error occured while reading a model: class {0}, member {1} - case element is empty.", modelObject.Name, modelMember.name));
			        }
			        modelMember.listValues.add(newLi.elementValue, newLi);
			        break;
				// The bounds are kept as strings and flagged as present. A missing min or max
				// leaves that bound unset.
				case "acceptableInterval":
					if(MemberDefinitionType.dtCollectable != modelMember.DefinitionType)
					{
						throw new ApplicationException(string.Format("An error occured while reading a model: class {0}, member {1} - acceptableInterval element must apply to Collectable members only.", modelObject.Name, modelMember.name));
					}
					while(reader.MoveToNextAttribute()) // Read the attributes.
			        {
						if("min" == reader.Name)
						{
							modelMember.acceptableMin = new PresenceOfValue();
							modelMember.acceptableMin.valueExists = true;
							modelMember.acceptableMin.stringValue = reader.Value;
						}
						else if("max" == reader.Name)
						{
							modelMember.acceptableMax = new PresenceOfValue();
							modelMember.acceptableMax.valueExists = true;
							modelMember.acceptableMax.stringValue = reader.Value;
						}
					}
					break;
		        // Only validated here; the interval text itself is stored by readXmlText.
		        case "resetInterval":
			        if(MemberDefinitionType.dtStateMachine != modelMember.DefinitionType)
			        {
				        throw new ApplicationException(string.Format("An error occured while reading a model: class {0}, member {1} - resetInterval element must apply to StateMachine members only.", modelObject.Name, modelMember.name));
			        }
			        break;
		        case "reportsSupplying":
			        this.throwExceptionNoMember("reportsSupplying");
			        if(MemberDefinitionType.dtCollectable != modelMember.DefinitionType)
			        {
				        throw new ApplicationException(string.Format("An error occured while reading a model: reportsSupplying element must apply to Collectable member only."));
			        }
			        modelMember.reportsSupplying = true;
			        break;
		        // Marks the current class as collectable, which lets traverseModelTree pass
		        // gathering intervals down into its members.
		        case "isCollectable":
			        modelObject.isCollectable = true;
			        break;
				case "password":
					this.throwExceptionNoMember("password");
					if(MemberDefinitionType.dtConfigurable != modelMember.DefinitionType)
					{
						throw new ApplicationException(string.Format("An error occured while reading a model: class {0}, member {1} - \"password\" element must apply to Configurable member only.", modelObject.Name, modelMember.name));
					}
					modelMember.isPassword = true;
					break;
			case "storageProtected":
		        this.throwExceptionNoMember("storageProtected");
				modelMember.isStorageProtected	= true;
		        break;
			case "isReplaceable":
                this.throwExceptionNoMember("isReplaceable");
				modelMember.isReplaceable	= true;
				break;
				// An action with id "onPostSave" only sets a flag on the member. At its end tag
				// such an action is not added to the member's actions collection.
				case "action":
					currentAction = new Action();
					while(reader.MoveToNextAttribute()) // Read the attributes.
					{
						if("id" == reader.Name)
						{
							currentAction.id = reader.Value;
						}
						else if("requiredRights" == reader.Name)
						{
							if("all" == reader.Value)
							{
								currentAction.rights = Rights.rtAll;
							}
							else if("admin" == reader.Value)
							{
								currentAction.rights = Rights.rtAdmin;
							}
						}
						else if("tooltip" == reader.Name)
						{
							currentAction.tooltip = reader.Value;
						}
					}
					if(0 == currentAction.id.CompareTo("onPostSave"))
					{
						modelMember.hasOnPostSaveAction = true;
					}
					break;
				// The built-in definition is attached to the current action. Only
				// defaultState="closed" changes its opened state.
				case "builtIn":
					this.throwExceptionNoMember("builtIn");
					currentAction.builtIn = new BuiltInDefinition();
					while(reader.MoveToNextAttribute()) // Read the attributes.
					{
						if("defaultState" == reader.Name && "closed" == reader.Value)
						{
							currentAction.builtIn.openedState = false;
						}
					}
					break;
				// Creates the condition holder on the current command; vectorEmpty and
				// vectorNonEmpty text entries fill its lists.
				case "disableIf":
					this.throwExceptionNoMember("disableIf");
					currentCommand.disableIf = new DisableIf();
					break;
				case "sameParent":
					this.throwExceptionNoMember("sameParent");
					while(reader.MoveToNextAttribute()) // Read the attributes.
					{
						if("name" == reader.Name)
						{
							currentRelationDefinition.m_scopeClass = String.Copy(reader.Value);
						}
					}
					break;
				case "notForReplication":
					this.throwExceptionNoMember("notForReplication");
					modelMember.notForReplication	= true;
					break;
				case "notEditable":
					this.throwExceptionNoMember("notEditable");
					modelMember.notEditable	= true;
					break;
				// "byAll" sets mode 0. A value containing "byFirst" keeps the text between the
				// first 8 characters and the last one. For example, "byFirst(3)" has length 10,
				// Substring(8, 1) gives "3", and the mode is 3. The member names come from the
				// element's text.
				case "unique":
					this.throwExceptionNoMember("unique");
					while(reader.MoveToNextAttribute()) // Read the attributes.
					{
						if("mode" == reader.Name)
						{
							if(0 == reader.Value.CompareTo("byAll"))
							{
								modelObject.uniqueMode = 0;
							}
							else if(-1 != reader.Value.IndexOf("byFirst"))
							{
								string value = reader.Value.Substring(8, reader.Value.Length-9);
								modelObject.uniqueMode = Convert.ToInt32(value);
							}
							else
							{
								throw new ApplicationException(string.Format("An error occured while reading a model: class {0} - \"unique\" element is incorrect.", modelObject.Name));
							}
						}
					}
					break;
				case "deleteChildren":
					this.throwExceptionNoMember("deleteChildren");
					currentRelationDefinition.DeleteChildren = true;
					break;
		        // Creates the class's tool collection. Each following tool is added to it keyed by
		        // id, and its member name is resolved to a member in initializeExtra.
		        case "tools":
			        modelObject.tools = new ModelCollection();
			        break;
		        case "tool":
			        Tool tl = new Tool();
			        while(reader.MoveToNextAttribute()) // Read the attributes.
			        {
				        if("id" == reader.Name)
				        {
					        tl.id = reader.Value;
				        }
				        else if("metric" == reader.Name)
				        {
					        tl.metric = Convert.ToInt32(reader.Value);
				        }
				        else if("member" == reader.Name)
				        {
					        tl.s_member = reader.Value;
				        }
			        }

			        modelObject.tools.add(tl.id, tl);
			        break;
		        // customSave is checked against the member only when the attribute is present.
		        case "collectOptions":
			        while(reader.MoveToNextAttribute()) // Read the attributes.
			        {
				        if("customSave" == reader.Name)
				        {
					        this.throwExceptionNoMember("customSave");
					        if(MemberDefinitionType.dtCollectable != modelMember.DefinitionType)
					        {
						        throw new ApplicationException(string.Format("An error occured while reading a model: customSave element must apply to Collectable member only."));
					        }
					        modelMember.customSave = reader.Value;
				        }
			        }
			        break;
				// The index is registered on the class right away, keyed by its required id. Its
				// member names come from the element's text and are checked at the index's end tag
				// and again when the class closes.
				case "index":
					currentIndex = new Index();
					while(reader.MoveToNextAttribute()) // Read the attributes.
					{
						if("id" == reader.Name)
						{
							currentIndex.id = reader.Value;
						}
						else if("unique" == reader.Name)
						{
							currentIndex.unique = reader.Value=="yes";
						}
					}
					if(null == currentIndex.id)
					{
						throw new ApplicationException(string.Format("An error occured while reading a model: Class {0} has an index without Id.", modelObject.Name));
					}
					modelObject.indexes.add(currentIndex.id, currentIndex);

					break;
				case "keys":
					modelMember.keyExists = true;
					break;
		        case "objectiveEntity":
			        while(reader.MoveToNextAttribute()) // Read the attributes.
			        {
				        if("id" == reader.Name)
				        {
					        modelObject.objectiveEntity = reader.Value;
				        }
			        }
			        break;
		        // noProxyTreeItem and ifVectorEmpty set the same property, so whichever comes last
		        // decides.
		        case "noProxyTreeItem":
			        this.throwExceptionNoMember("noProxyTreeItem");
			        modelMember.proxyTreeItem = ProxyItemType.ptAlwaysNoProxy;
			        break;
		        case "ifVectorEmpty":
                    this.throwExceptionNoMember("ifVectorEmpty");
                    modelMember.proxyTreeItem = ProxyItemType.ptNoProxyIfEmpty;
                    break;
		    }
	    } // readXmlElement()

	    #endregion

		/// <summary>
		/// Finishes the structure that the start tags began. Most work happens when a class closes,
		/// because only then are all of its members known and name references can be resolved.
		/// </summary>
		private void readXmlEndElement()
		{
	        switch(reader.Name)
	        {
		        case "class":
			        // Members are collected into lists first so that ClassMembers is not changed
			        // while it is being enumerated.
			        ArrayList scalars = new ArrayList();
			        ArrayList nonprimitiveVectors = new ArrayList();
			        foreach(ModelMember mem in modelObject.ClassMembers)
			        {
				        if(MemberDefinitionType.dtCollectable == mem.DefinitionType && mem.IsArray)
				        {
					        scalars.Add(mem);
					        if(!mem.IsPrimitive)
					        {
						        nonprimitiveVectors.Add(mem);
					        }
				        }
			        }
			        // Each collectable array member gets a tinyint companion. For non-primitive
			        // ones a string companion is added as well. For a member "clients" these are
			        // "clients$Cardinality" (collectable) and "clients$ClassName" (configurable,
			        // not editable), and both are linked back to the original member.
			        foreach(ModelMember mem in scalars)
			        {
				        ModelMember mamber = new ModelMember(this, modelObject);
				        mamber.className = "tinyint";
				        mamber.definitionType = MemberDefinitionType.dtCollectable;
				        mamber.isArray = false;
				        mamber.memberType = Type.dtTinyInt;
				        mamber.name = mem.Name + "$Cardinality";
				        mem.m_cardinalityMember = mamber;
				        modelObject.ClassMembers.add(mamber);
			        }
			        foreach(ModelMember mem in nonprimitiveVectors)
			        {
				        ModelMember mamber = new ModelMember(this, modelObject);
				        mamber.className = "string";
				        mamber.definitionType = MemberDefinitionType.dtConfigurable;
				        mamber.isArray = false;
				        mamber.memberType = Type.dtString;
				        mamber.name = mem.Name + "$ClassName";
				        mamber.notEditable = true;
				        mem.ClassNameMember = mamber;
				        modelObject.ClassMembers.add(mamber);
			        }
			        // Display and description items were stored by name only; now that the class
			        // is complete, each is linked to its member through AllMembers.
			        foreach(ModelClass.descriptionItem item in modelObject.displayAsMembers)
			        {
				        item.member = (ModelMember)modelObject.AllMembers[item.memberName];
			        }
			        foreach(ModelClass.descriptionItem item in modelObject.descriptionMembers)
			        {
				        item.member = (ModelMember)modelObject.AllMembers[item.memberName];
			        }

			        ArrayList toDel = null;

			        // Before this step uniqueMembers maps names to names. Copying the keys first
			        // lets each entry be replaced by its member object without changing the table
			        // while its Keys are enumerated.
			        toDel = new ArrayList(modelObject.uniqueMembers.table.Keys);
			        foreach(string key in toDel)
			        {
				        modelObject.uniqueMembers.table[key] = modelObject.AllMembers[key];
			        }
					// Index member names are resolved through classMembers rather than AllMembers.
					// An index with no names stops loading.
					foreach(Index index in modelObject.Indexes)
					{
						if(null == index.indexMembersNames ||index.indexMembersNames.Length <1)
						{
							throw new ApplicationException(string.Format("An error occured while reading a model: Class {0}, Index {1} must have at least one member.", modelObject.Name, index.id));
						}
						index.indexMembers = new ArrayList(index.indexMembersNames.Length);
						for(int i=0; i<index.indexMembersNames.Length; i++)
						{
							index.indexMembers.Add(modelObject.classMembers[index.indexMembersNames[i]]);
						}
					}
					break;
		        case "member":
			        // Catches members that had no type element at all, which the check in the
			        // "type" case cannot see.
			        if(Type.dtUndefined == modelMember.memberType && null == modelMember.Base)
			        {
				        throw new ApplicationException(string.Format("An error occured while reading a model: class {0} has a member {1} with no type.", modelObject.Name, modelMember.name));
			        }
					break;
				case "relation":
					if(null == modelMember.relationList)
					{
						modelMember.relationList = new Hashtable();
					}
					// Hashtable.Add throws on a duplicate key, so one member cannot hold two
					// relations to the same target class.
					modelMember.relationList.Add(currentRelationDefinition.m_className, currentRelationDefinition);
					currentRelationDefinition = null;
					break;
				case "command":
					// Commands are keyed by the string form of their numeric id.
					modelMember.commands.add(string.Format("{0}",currentCommand.id), currentCommand);
					break;
				case "action":
					if(0 == currentAction.id.CompareTo("onPostSave"))
					{
						modelMember.hasOnPostSaveAction = true;
					}
					else
					{
						if(null == modelMember.actions)
						{
							modelMember.actions = new ModelCollection();
						}
						modelMember.actions.add(currentAction.id, currentAction);
					}
					break;
				case "index":
					if(null != currentIndex && null == currentIndex.indexMembersNames)
					{
						throw new ApplicationException(string.Format("An error occured while reading a model: Class {0}, Index {1} must have at least one member.", modelObject.Name, currentIndex.id));
					}
					break;
	        }	        
			// Pops one name. Any leftover entries from empty elements are trimmed by depth at the
			// next start tag.
			stack.RemoveAt(stack.Count-1);
		} // readXmlEndElement()

		#region ReadXmlText
		/// <summary>
		/// Text is routed by the current element and, for some cases, its parent. The first
		/// matching branch wins, so a branch that checks only the top element (such as "unique" or
		/// "order") catches that element under any parent.
		/// </summary>
		private void readXmlText()
		{
			if("class" == (string)stack[stack.Count-2] && "explanation" == (string)stack[stack.Count-1])
			{
				modelObject.explanation = reader.Value;
			}
			else if("member" == (string)stack[stack.Count-2] && "explanation" == (string)stack[stack.Count-1])
			{
				this.throwExceptionNoMember("explanation");
				// Member explanations go through Regex.Unescape, so escapes such as \n in the text
				// become real characters. Class explanations are stored unchanged.
				modelMember.explanation = System.Text.RegularExpressions.Regex.Unescape(reader.Value);
			}
			else if("member" == (string)stack[stack.Count-2] && "context" == (string)stack[stack.Count-1])
			{
				this.throwExceptionNoMember("context");
				modelMember.context = reader.Value;
			}
			else if("displayAs" == (string)stack[stack.Count-2] && "displayItem" == (string)stack[stack.Count-1])
			{
				currentDisplayAsItem.memberName = reader.Value;
				modelObject.displayAsMembers.add(reader.Value, currentDisplayAsItem);
			}
			else if("description" == (string)stack[stack.Count-2] && "displayItem" == (string)stack[stack.Count-1])
			{
				currentDescriptionItem.memberName = reader.Value;
				modelObject.descriptionMembers.add(reader.Value, currentDescriptionItem);
			}
			else if("unique" == (string)stack[stack.Count-1])
			{
				// A comma-separated list of names, stored with each name as both key and value
				// until the class end tag replaces the value with the member. Spaces are not
				// trimmed, so "a, b" gives " b".
				string[] fields = reader.Value.Split(",".ToCharArray());
				foreach(string mem in fields)
				{
					modelObject.uniqueMembers.add(mem, mem);
				}
			}
			else if("linkFrom" == (string)stack[stack.Count-1])
			{
				// The source and target member names of the current relation, both
				// comma-separated.
				string[] fields = reader.Value.Split(",".ToCharArray());
				foreach(string mem in fields)
				{
					currentRelationDefinition.m_fromMembersNames.Add(mem);
				}
			}
			else if("linkTo" == (string)stack[stack.Count-1])
			{
				string[] fields = reader.Value.Split(",".ToCharArray());
				foreach(string mem in fields)
				{
					currentRelationDefinition.m_toMembersNames.Add(mem);
				}
			}
			else if("order" == (string)stack[stack.Count-1])
			{
				// Chooses the same target as the "order" start tag did, then stores the text as an
				// integer for absolute order or as a member name for relative order.
				OrderDefinition order = null;
				if("builtIn" == (string)stack[stack.Count-2])
					order = currentAction.builtIn.order;
				else if("command" == (string)stack[stack.Count-2])
					order = currentCommand.order;
				else order = modelMember.order;
				if(OrderType.otAbsolute == order.memberOrderType)
				{
					order.absoluteOrder = Convert.ToInt32(reader.Value);
				}
				else if(OrderType.otRelative == order.memberOrderType)
				{
					order.relativeOrder = reader.Value;
				}
				else
				{
					throw new ApplicationException(string.Format("An error occured while reading a model: type of order element hasn't defined."));
				}
			}
			else if("commands" == (string)stack[stack.Count-2] && "command" == (string)stack[stack.Count-1])
			{
				// A command's text is its description, and the command must already have a type.
				// The member's commands collection is created here when it does not yet exist.
				if(0 == currentCommand.type.Length)
				{
					throw new ApplicationException(string.Format("An error occured while reading a model: Class {0}, Member {1} have a command without type.", modelObject.Name, modelMember.Name));
				}
				currentCommand.description = reader.Value;
				if(null == modelMember.commands)
				{
					modelMember.commands = new ModelCollection();
				}
			}
			else if("defaultValue" == (string)stack[stack.Count-1])
			{
				modelMember.defaultValue = reader.Value;
			}
			else if("height" == (string)stack[stack.Count-1])
			{
				// As with the height element, the grandparent decides whether the number goes to
				// the built-in size or the member size.
				if("builtIn" == (string)stack[stack.Count-3])
				{
					currentAction.builtIn.size.height = Convert.ToInt32(reader.Value);
				}
				else
				{
					modelMember.size.height = Convert.ToInt32(reader.Value);
				}
			}
			else if("width" == (string)stack[stack.Count-1])
			{
				if("builtIn" == (string)stack[stack.Count-3])
				{
					currentAction.builtIn.size.width = Convert.ToInt32(reader.Value);
				}
				else
				{
					modelMember.size.width = Convert.ToInt32(reader.Value);
				}
			}
			else if("class" == (string)stack[stack.Count-2] && "title" == (string)stack[stack.Count-1])
			{
				modelObject.title = reader.Value;
			}
			else if("member" == (string)stack[stack.Count-2] && "title" == (string)stack[stack.Count-1])
			{
				modelMember.title = reader.Value;
			}
			else if("resetInterval" == (string)stack[stack.Count-1])
			{
				modelMember.resetInterval = reader.Value;
			}
			else if("actions" == (string)stack[stack.Count-2] && "action" == (string)stack[stack.Count-1])
			{
				// An action's text requires an id from its start tag.
				if(null == currentAction.id)
				{
					throw new ApplicationException(string.Format("An error occured while reading a model: Class {0}, Member {1} have an action without Id.", modelObject.Name, modelMember.Name));
				}
				currentAction.text = String.Copy(reader.Value);
			}
			else if("indexes" == (string)stack[stack.Count-2] && "index" == (string)stack[stack.Count-1])
			{
				// String.Split always returns at least one element, even for empty text.
				string[] members = reader.Value.Split(",".ToCharArray());
				if(members.Length <1)
				{
					throw new ApplicationException(string.Format("An error occured while reading a model: Class {0}, Index {1} must have at least one member.", modelObject.Name, currentIndex.id));
				}
				else
				{
					currentIndex.indexMembersNames = members;
				}
			}
			else if("entities" == (string)stack[stack.Count-1])
			{
			}
			else if("vectorEmpty" == (string)stack[stack.Count-1])
			{
				currentCommand.disableIf.vectorEmptyList.Add(String.Copy(reader.Value));
			}
			else if("vectorNonEmpty" == (string)stack[stack.Count-1])
			{
				currentCommand.disableIf.vectorNonEmptyList.Add(String.Copy(reader.Value));
			}
		} // readXmlText()

		#endregion

		/// <summary>
		/// Rejects an element that needs a member when no member or root object has been read yet.
		/// Because modelMember is never cleared, the check passes for any element after the first
		/// member.
		/// </summary>
		private void throwExceptionNoMember(string name)
		{
			if(null == modelMember)
			{
				ApplicationException ex = new ApplicationException(string.Format("An error occured while reading a model: {0} attribute doesn't belong to any member.", name));
				throw ex;
			}
		}

	#endregion

	#region Export
	/// <summary>
	/// Reads the model file from disk again; it does not reflect the in-memory objects.
	/// </summary>
	public System.Xml.XPath.IXPathNavigable getXml()
	{
		return new System.Xml.XPath.XPathDocument(ModelFilePath);
	}

	/// <summary>
	/// Loads the file into a DOM without resolving external resources and writes it to the caller's
	/// writer, which the caller keeps and must flush or close.
	/// </summary>
	public void export(XmlWriter writer)
	{
		XmlDocument document = new XmlDocument();
		document.XmlResolver = null;
		document.Load(this.ModelFilePath);
		document.WriteTo(writer);
	}

	/// <summary>
	/// Copies the model file to the given path, overwriting any existing file there.
	/// </summary>
	public void exportXml(string path)
	{
		System.IO.File.Copy(this.ModelFilePath, path,true); 
	}
	#endregion

        /// <summary>
        /// Gets the model path depending on called mode (web or windows).
        /// </summary>
        private string ModelFilePath
        {
            get
            {
                // ModelPath always ends with a separator, so plain concatenation gives, for
                // example, C:\site\bin\wifi-model.xml.
                return ModelPath + "wifi-model.xml";
            }
        }
        
        /// <summary>
        /// Under ASP.NET (a non-empty AppDomainAppId) this is the application path plus bin\, for
        /// example C:\site\ giving C:\site\bin\. Otherwise it is the AppDomain base directory with
        /// trailing slashes trimmed and one separator added back, for example C:\tool\ giving
        /// C:\tool\.
        /// </summary>
        public string ModelPath
        {
            get
            {
                string modelPath = string.Empty;
                if (System.Web.HttpRuntime.AppDomainAppId != null && System.Web.HttpRuntime.AppDomainAppId.Length > 0)
                {
                    modelPath = System.Web.HttpRuntime.AppDomainAppPath;
                }

                string modelFullPath = (modelPath != null && modelPath.Length > 0) ?
                    System.IO.Path.Combine(modelPath, @"bin\") : "";

                if (modelFullPath == null || modelFullPath == "")
                    modelFullPath = System.AppDomain.CurrentDomain.BaseDirectory.TrimEnd('/', '\\') + System.IO.Path.DirectorySeparatorChar;

                return modelFullPath;
            }
        }

        #region initializeExtra
        /// <summary>
        /// Runs after all classes are loaded, because it looks classes up by name. Each
        /// non-primitive member registers itself as a parent of the class it refers to, keyed
        /// "Owner.member" (for example "Router.ports"). Each class with a base registers among its
        /// base's heirs. Each tool's member name is resolved through AllMembersEx. Finally the root
        /// tree is walked.
        /// </summary>
        private	void initializeExtra()
		{
			foreach(ModelClass cl in this.ModelClasses)
			{
                foreach (ModelMember mem in cl.ClassMembers)
				{
					if(!mem.IsPrimitive)
					{
						ModelClass referencedClass	= modelClasses[mem.ClassName];
						if(null == referencedClass.Parents)
						{
							referencedClass.Parents = new ModelCollection();
						}
						referencedClass.Parents.add(string.Format("{0}.{1}", cl.Name, mem.Name), mem);
					}
				}
                if (cl.BaseClass != null)
                {
                    cl.BaseClass.heirs.add(cl.name, cl);
                }
				if(null != cl.Tools)
				{
					foreach(Tool tool in cl.Tools)
					{
						tool.member = (ModelMember)cl.AllMembersEx[tool.s_member];
					}
				}
			}
			traverseModelTree(null);
		}

		/// <summary>
		/// memList is the path of members from the root (entered as null) to the current node.
		/// clList holds the names of classes on that path and is cleared on the way back up. A
		/// class can therefore be visited again through another path, while a class that contains
		/// itself stops the recursion.
		/// </summary>
		private ArrayList memList = new ArrayList();
		private Hashtable clList = new Hashtable();
		
		/// <summary>
		/// Depth-first walk from the root object's class through composite members. Inside a
		/// collectable class, a collectable member whose interval is still -1 takes the interval of
		/// the member through which the class was reached. For example, a member with 300 leads
		/// into a class whose collectable member has -1, so that member becomes 300. Because the
		/// assignment happens before recursing, the inherited value passes further down.
		/// </summary>
		private void traverseModelTree(ModelMember mem)
		{
			memList.Add(mem);
			ModelClass cl = null;
			if(null == mem)
			{
				cl = RootObject.Class;
			}
			else
			{
				if(Type.dtComposite == mem.MemberType)
				{
					cl = ModelClasses[mem.ClassName];
				}
			}

			if(null != cl && null == clList[cl.Name])
			{
				clList[cl.Name] = cl;
				foreach(ModelMember submem in cl.AllMembers)
				{
					if(MemberDefinitionType.dtCollectable == submem.DefinitionType && -1 == submem.DefaulGatheringInterval && cl.IsCollectable)
					{
						submem.defaulGatheringInterval = ((ModelMember)memList[memList.Count-1]).DefaulGatheringInterval;
					}
					traverseModelTree(submem);
				}
				clList[cl.Name] = null;
			}
			memList.RemoveAt(memList.Count-1);
		}
	#endregion
		/// <summary>
		/// Shows the product name and model version read from the model element.
		/// </summary>
		public override string ToString()
        {
			return string.Format("model:product='{0}', version='{1}'", ProductName, ModelVersion);
		}
	}
}
