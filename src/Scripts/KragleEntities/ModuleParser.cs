/*
 * Turns script text into KragleModuleDefinition objects and reports failure as an ErrorOutput
 * alongside a null result. The Kode path tokenizes with KragleKodeTokenizer and wraps each token
 * as an entity token in one KragleEntityExpression. It then runs generateIntermediates with a
 * KragleKodeRuleSet and lets ExecutableBuilder build the modules. The keyword path reads
 * KragleTokenizer tokens: ParseKragleModules consumes each module keyword, and TryParseModule
 * reads the rest of that module, using ParseList for bracketed wire lists. TryParseModule then
 * checks that every referenced wire resolves to an import or a node of the same module.
 */
using System.Collections.Generic;

// Class used for parsing Kragle script
public class KragleModuleParser
{
	/// Created if the parsing fails.
	public class ErrorOutput
	{
		private string m_message;
		private int m_line;

		public ErrorOutput(string message, int line)
		{
			m_message = message;
			m_line = line;
		}

		public string Message {
			get {
				return m_message;
			}
			set {
				m_message = value;
			}
		}

		public int Line {
			get {
				return m_line;
			}
			set {
				m_line = value;
			}
		}

		public override string ToString() {
			return "Error line " + m_line + ": " + m_message;
		}
	}

    private static List<KragleModuleDefinition> ParseKragleModulesWithKodeSupport(string rawText, out ErrorOutput outError)
    {
        // Cleared up front so a successful return leaves it null. Callers such as the node factory
        // test outError rather than the list to detect success.
        outError = null;

        KragleKodeTokenizer tokenizer = new KragleKodeTokenizer();
        bool error;
        List<KragleKodeToken> tokens = tokenizer.Tokenize(rawText, out error);
        

        // On a tokenizer error the partial token list is discarded and only a generic message is
        // reported.
        if (!error)
        {
            KragleEntityExpression entityExpression = new KragleEntityExpression();

            for (int i = 0; i < tokens.Count; i++)
            {
                // Entity tokens keep the tokenizer's source order as the expression's elements.
                entityExpression.Elements.Add(tokens[i].CreateKragleEntityToken());
            }

            var kodeRuleSet = new KragleKodeRuleSet();
            var parseError = new KragleKodeError();
            
            bool debug = false;
            if (debug) UnityEngine.Debug.Log(entityExpression.DebugPrint(0));

            // generateIntermediates reports problems through parseError rather than a return
            // value, so HasError must be checked before modules are built.
            entityExpression.generateIntermediates(kodeRuleSet, parseError);

            if(!parseError.HasError)
            {
                var definitions = ExecutableBuilder.GenerateKragleModules(entityExpression);

                if(debug && definitions != null)
                {
                    UnityEngine.Debug.Log(entityExpression.DebugPrint(0));

                    UnityEngine.Debug.Log("Executables");

                    string result = string.Empty;

                    for (int i = 0; i < definitions.Count; i++)
                    {
                        KragleModuleDefinition moduleDefinition = definitions[i];
                        result += "Module " + moduleDefinition.Name;

                        for (int j = 0; j < moduleDefinition.Nodes.Count; j++)
                        {
                            KragleNodeDefinition nodeDefinition = moduleDefinition.Nodes[j];
                            result += "\n\tNode " + nodeDefinition.Name + " : " + nodeDefinition.Type;
                            if (nodeDefinition.KodeStatement != null)
                            {
                                KragleKodeError executableError = new KragleKodeError();
                                var executable = nodeDefinition.KodeStatement.GenerateExecutable(executableError);

                                if(executableError.HasError)
                                {
                                    result += "\n\t\tkode error: " + executableError.Message;
                                }
                                else
                                {
                                    result += "\n" + executable.DebugPrint(2);
                                }
                            }
                        }

                        result += "\n";
                    }

                    UnityEngine.Debug.Log(result);
                }

                return definitions;
            }
            else
            {
                outError = new ErrorOutput("Generate intermediates Error! " + parseError.Message, 1);
            }
        }
        else
        {
            outError = new KragleModuleParser.ErrorOutput("Error in Kragle script", 1);
        }

        return null;
    }

	// Return null on error
	public static List<KragleModuleDefinition> ParseKragleModules(string rawText, out ErrorOutput outError) {

        if(rawText.ToString() == rawText) return ParseKragleModulesWithKodeSupport(rawText, out outError);

		outError = null;

		// An input with no tokens returns this empty list with outError null, not a null result.
		List<KragleModuleDefinition> modules = new List<KragleModuleDefinition> ();

		KragleTokenizer tokenizer = new KragleTokenizer (rawText);

		string token = tokenizer.NextToken ();
		if (token == null) {
			// Empty file, or only empty space.
			return modules;
		} else if (token != KragleKeywords.Module) {
			// First token must be module keyword
			outError = new ErrorOutput("First token must be module", tokenizer.CurrentLine);
			return null;
		}

		while (true) {
			KragleModuleDefinition module;
			string nextMode;
			// The module keyword was consumed above or by the previous TryParseModule, so each
			// call starts reading at the module name.
			if (TryParseModule (tokenizer, out module, out nextMode, out outError)) {
				if (module != null) {
					modules.Add (module);
				}

				if (nextMode == null) {
					// EOF
					break;
				} else  if (nextMode == KragleKeywords.Module) {
					// A nextMode equal to the module keyword means TryParseModule stopped at the
					// next module and already consumed the keyword, so the loop simply parses
					// again.
					continue;
				}
				outError = new ErrorOutput("Unexpected command token " + nextMode, tokenizer.CurrentLine);
				return null;
			}

			// Parser error.
			return null;
		}

		return modules;
	}
		
	/// <summary>
	/// Reads one module, starting after its keyword, until end of input or the next module keyword,
	/// which it reports in outNextMode. On failure outModule stays null and outError holds the
	/// message with the tokenizer's current line.
	/// </summary>
	private static bool TryParseModule(KragleTokenizer tokenizer, out KragleModuleDefinition outModule, out string outNextMode, out ErrorOutput outError) {
		outModule = null;
		outError = null;
		outNextMode = null;

		KragleModuleDefinition module = new KragleModuleDefinition();

		// Name of module
		string moduleName = tokenizer.NextToken ();
		if (string.IsNullOrEmpty (moduleName)) {
			outError = new ErrorOutput ("No module name", tokenizer.CurrentLine);
			return false;
		}

		module.Name = moduleName;

		// currentNode is the node that key = value lines attach to. Import, export and module
		// reset it, so a mapping line directly after one of those is rejected as an unexpected
		// token.
		KragleNodeDefinition currentNode = null;

		while (true) {
			string token = tokenizer.NextToken ();
			if (string.IsNullOrEmpty (token)) {
				// Legitimate EOF
				currentNode = null;
				break;
			} else if (token == KragleKeywords.Module) {
				currentNode = null;
				outNextMode = token;
				break;
			} else if (token == KragleKeywords.Import) {
				currentNode = null;
				string localName = tokenizer.NextToken ();
				if (string.IsNullOrEmpty (localName)) {
					outError = new ErrorOutput ("No import name specified", tokenizer.CurrentLine);
					return false;
				}
				// An import needs only a local name and becomes an input connector. Wires refer to
				// it with module as node part and this name as property part.
				KragleConnectorDefinition connector = new KragleConnectorDefinition ();
				connector.Name = localName;
				connector.IsInput = true;

				module.Connectors.Add (connector);

			} else if (token == KragleKeywords.Export) {
				currentNode = null;
				string localName = tokenizer.NextToken ();
				if (string.IsNullOrEmpty (localName)) {
					outError = new ErrorOutput ("No export name specified", tokenizer.CurrentLine);
					return false;
				}

				// Export syntax is export name @ wire. The wire is checked against nodes and
				// imports only after the whole module has been read.
				string symbol = tokenizer.NextToken ();
				if (symbol != "@") {
					outError = new ErrorOutput ("Mising symbol '@' for export wire link", tokenizer.CurrentLine);
					return false;
				}

				string sourceWire = tokenizer.NextToken ();
				if (string.IsNullOrEmpty (sourceWire)) {
					outError = new ErrorOutput ("No source wire specified", tokenizer.CurrentLine);
					return false;
				}
				KragleConnectorDefinition connector = new KragleConnectorDefinition ();
				connector.Name = localName;
				connector.IsInput = false;
				connector.SourceWire = sourceWire;

				module.Connectors.Add (connector);

			} else if (token == KragleKeywords.Node) {
				currentNode = null;
				string nodeName = tokenizer.NextToken ();
				if (string.IsNullOrEmpty (nodeName)) {
					outError = new ErrorOutput ("No node name specified", tokenizer.CurrentLine);
					return false;
				}

				// check for duplicates
				foreach (KragleNodeDefinition nodeDefinition in module.Nodes) {
					if (nodeDefinition.Name == nodeName) {
						outError = new ErrorOutput("Duplicate node name " + nodeName, tokenizer.CurrentLine);
						return false;
					}
				}

				string col = tokenizer.NextToken ();
				if (col != ":") {
					outError = new ErrorOutput ("Expected symbol ':'", tokenizer.CurrentLine);
					return false;
				}
				
				string nodeType = tokenizer.NextToken ();
				if (string.IsNullOrEmpty(nodeType)) {
					outError = new ErrorOutput ("No type specified", tokenizer.CurrentLine);
					return false;
				}

				KragleNodeDefinition nodeDef = new KragleNodeDefinition ();
				nodeDef.Name = nodeName;
				nodeDef.Type = nodeType;
				module.Nodes.Add (nodeDef);
				currentNode = nodeDef;
			} else if (currentNode != null) {
				// Parse wire and property mapping
				string key = token;

				string symbol = tokenizer.NextToken ();
				if (symbol != "=") {
					outError = new ErrorOutput ("Expected symbol '='", tokenizer.CurrentLine);
					return false;
				}

				string value = tokenizer.NextToken ();

				bool isWire = false;
				// This is a wire mapping
				if (value == "@") {
					isWire = true;
					value = tokenizer.NextToken ();
				}

				if (string.IsNullOrEmpty(value)) {
					outError = new ErrorOutput ("No value specified", tokenizer.CurrentLine);
					return false;
				}

				// Inputs and properties share one key space per node, so the same key cannot be
				// both a wire and a property.
				if (currentNode.InputMap.ContainsKey (key) || currentNode.Properties.ContainsKey(key)) {
					outError = new ErrorOutput("Duplicate key " + key, tokenizer.CurrentLine);
					return false;
				}

				if (isWire) {
					if (value == "[") {
						List<string> listContent = ParseList (tokenizer, out outError);
						if (outError != null) {
							return false;
						}
						currentNode.InputMap.Add (key, listContent);
					} else {
						// A single wire is stored as a one-element list, so every input key maps
						// to a list.
						List<string> singleContent = new List<string> ();
						singleContent.Add (value);
						currentNode.InputMap.Add (key, singleContent);
					}
				} else {
					// A bare [ without @ is an error; lists are allowed only for wires.
					if (value == "[") {
						outError = new ErrorOutput ("Arrays not allowed for properties", tokenizer.CurrentLine);
						return false;
					}
						
					currentNode.Properties.Add(key, value);
				}


			} else {
				outError = new ErrorOutput("Unexpected token: '" + token + "'", tokenizer.CurrentLine);
				return false;
			}
		}


        // Finally we need to check that each wire that a node is waiting on is a valid wire, e.g. module.something (and that something exists) or some node in this module
        HashSet<string> validWires = new HashSet<string>();
        foreach (var node in module.Nodes)
        {
            foreach (var pair in node.InputMap)
            {
                foreach (var wire in pair.Value)
                {
                    validWires.Add(wire);
                }
            }
        }

        foreach (var connector in module.Connectors)
        {
            if(!connector.IsInput)
            {
                // All output connectors listen to something in the module
                validWires.Add(connector.SourceWire);
            }
        }

        foreach (var wireName in validWires)
        {
            string nodePart, propertyPart;
            // Each wire must split into a node part and a property part. For module wires the
            // property part must name an import. For node wires only the node name is checked, so
            // b.out passes whenever node b exists in this module, whether declared before or
            // after.
            if (KragleScope.GetWireNameComponents(wireName, out nodePart, out propertyPart))
            {
                if (nodePart == "module")
                {
                    bool found = false;
                    foreach (var connector in module.Connectors)
                    {
                        if (connector.IsInput && connector.Name == propertyPart)
                        {
                            found = true;
                            break;
                        }
                    }
                    if(!found)
                    {
                        // Errors from this check report the tokenizer's line at the end of the
                        // module, not the line where the wire appears.
                        outError = new ErrorOutput("Module " + module.Name + " listens on wire " + wireName + " but no such import exists", tokenizer.CurrentLine);
                        return false;
                    }
                }
                else
                {
                    bool found = false;
                    foreach (var node in module.Nodes)
                    {
                        if (node.Name == nodePart)
                        {
                            found = true;
                            break;
                        }
                    }
                    if (!found)
                    {
                        outError = new ErrorOutput("Module " + module.Name + " listens on wire " + wireName + " but no node or import named " + nodePart + " exists", tokenizer.CurrentLine);
                        return false;
                    }
                }
            }
            else
            {
                outError = new ErrorOutput("Module " + module.Name + " listens on invalid wire " + wireName, tokenizer.CurrentLine);
                return false;
            }
        }

		outModule = module;
		return true;
	}
		
	/// <summary>
	/// Maps a lowercase type name to KragleType. Matching is exact, so Int or IntList return false
	/// with outType left as KragleType.None.
	/// </summary>
	private static bool ParseType(string type, out KragleType outType)
	{
		// outType is set to anything invalid.
		outType = KragleType.None;

		switch (type) {
			case "int":
				outType = KragleType.Int;
				break;
			case "intList":
				outType = KragleType.IntList;
				break;
			case "unit":
				outType = KragleType.Unit;
				break;
			case "unitList":
				outType = KragleType.UnitList;
				break;
			case "tile":
				outType = KragleType.Tile;
				break;
			case "tileList":
				outType = KragleType.TileList;
				break; 
			case "trigger":
				outType = KragleType.Trigger;
				break;
			case "triggerList":
				outType = KragleType.TriggerList;
				break;
			default:
				// Type did not match any of our types.
				return false;
		}

		return true;
	}

	/// <summary>
	/// Called after the opening [ has been consumed, it reads names up to ] and skips commas. So
	/// [a, b] and [a b] both give a and b, and [] gives an empty list. End of input before ], or a
	/// nested [, returns null with outError set.
	/// </summary>
	private static List<string> ParseList(KragleTokenizer tokenizer, out ErrorOutput outError) {
		outError = null;
		List<string> content = new List<string> ();
		while (true) {
			string token = tokenizer.NextToken ();
			if (string.IsNullOrEmpty(token)) {
				outError = new ErrorOutput ("Expected ']'", tokenizer.CurrentLine);
				return null;
			}

			if (token == "]") {
				break;
			} else if (token == ",") {
				continue;
			} else if (token == "[") {
				outError = new ErrorOutput ("Unexpected '['", tokenizer.CurrentLine);
				return null;
			}

			content.Add (token);
		}

		return content;
	}
}
