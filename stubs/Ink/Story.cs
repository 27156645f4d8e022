// Stand-in for the ink runtime, which is not to be had here: it runs the part of ink's compiled
// JSON (inkVersion 21) that the game's stories use, with only the members that the game calls.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using System.Text.Json;

namespace Ink.Runtime {

	public class Choice {
		public string text;
		internal Container container;
		internal int index;
	}

	public class VariablesState {
		internal Dictionary<string, object> values = new Dictionary<string, object>();
		internal Dictionary<string, Story.VariableObserver> observers = new Dictionary<string, Story.VariableObserver>();

		// An int is kept as a boxed int, a string as a string.
		public object this[string name] {
			get {
				values.TryGetValue(name, out var value);
				return value;
			}
			set {
				var before = new Dictionary<string, object>(values);
				values[name] = value;
				Notify(before);
			}
		}

		// Tells each observer the new value of its variable, if that changed since before.
		internal void Notify (Dictionary<string, object> before) {
			foreach (var name in values.Keys.ToList()) {
				if (!Equals(before.GetValueOrDefault(name), values[name]) && observers.TryGetValue(name, out var observer)) {
					observer(name, values[name]);
				}
			}
		}
	}

	/// <summary>
	/// An array of the JSON: its content, and the sub-containers named in its last element.
	/// </summary>
	internal class Container {
		public List<object> content = new List<object>();
		public Dictionary<string, Container> named = new Dictionary<string, Container>();
		public Container parent;
		// The place in the parent's content, or -1 for a container that is only named.
		public int index;
		public string name;

		public Container (JsonElement array, Container parent, int index) {
			this.parent = parent;
			this.index = index;
			var items = array.EnumerateArray().ToList();
			for (int i = 0; i < items.Count - 1; i++) {
				if (items[i].ValueKind == JsonValueKind.Array) {
					var child = new Container(items[i], this, i);
					content.Add(child);
					if (child.name != null) {
						named[child.name] = child;
					}
				} else {
					content.Add(items[i]);
				}
			}
			if (items.Last().ValueKind == JsonValueKind.Object) {
				foreach (var property in items.Last().EnumerateObject()) {
					if (property.Name == "#n") {
						name = property.Value.GetString();
					} else if (!property.Name.StartsWith("#")) {
						named[property.Name] = new Container(property.Value, this, -1);
					}
				}
			}
		}
	}

	public class Story {
		public delegate void VariableObserver (string variableName, object newValue);

		private static readonly object Void = new object();

		public VariablesState variablesState = new VariablesState();
		public List<Choice> currentChoices = new List<Choice>();

		private Dictionary<string, Action> externals = new Dictionary<string, Action>();
		private List<object> stack = new List<object>();
		private StringBuilder text;
		private Container root;
		// The next element to run is container.content[index]; no container once the story ends.
		private Container container;
		private int index;

		public Story (string json) {
			root = new Container(JsonDocument.Parse(json.TrimStart('\uFEFF')).RootElement.GetProperty("root"), null, -1);
			if (root.named.TryGetValue("global decl", out container)) {
				Run();
			}
			container = root;
			index = 0;
		}

		public bool canContinue { get { return container != null; } }

		public void BindExternalFunction (string funcName, Action func) {
			externals[funcName] = func;
		}

		public void ObserveVariable (string variableName, VariableObserver observer) {
			variablesState.observers[variableName] = observer;
		}

		public void ChooseChoiceIndex (int choiceIdx) {
			container = currentChoices[choiceIdx].container;
			index = currentChoices[choiceIdx].index;
			currentChoices.Clear();
		}

		public string Continue () {
			var before = new Dictionary<string, object>(variablesState.values);
			var line = Run();
			variablesState.Notify(before);
			return line;
		}

		/// <summary>
		/// Runs to the end of a line. After its newline it runs on through what outputs nothing;
		/// the next line's text or an external call sends it back to just after the newline.
		/// </summary>
		private string Run () {
			var line = new StringBuilder();
			(Container container, int index, Dictionary<string, object> values, int choices)? afterLine = null;
			while (container != null) {
				if (index >= container.content.Count) {
					// A container that is only named has no place to return to.
					index = container.index + 1;
					container = container.index < 0 ? null : container.parent;
					continue;
				}
				var item = container.content[index++];
				if (item is Container inner) {
					container = inner;
					index = 0;
					continue;
				}
				var element = (JsonElement) item;
				var command = element.ValueKind == JsonValueKind.String ? element.GetString() : null;
				var isOutput = command != null && command.StartsWith("^") && text == null;
				if (afterLine != null && (isOutput || element.ValueKind == JsonValueKind.Object && element.TryGetProperty("x()", out _))) {
					(container, index, variablesState.values, _) = afterLine.Value;
					currentChoices.RemoveRange(afterLine.Value.choices, currentChoices.Count - afterLine.Value.choices);
					stack.Clear();
					break;
				}
				if (isOutput) {
					line.Append(command, 1, command.Length - 1);
				} else if (command == "\n") {
					// A newline with nothing before it on its line is dropped.
					if (line.Length > 0 && afterLine == null) {
						line.Append('\n');
						afterLine = (container, index, new Dictionary<string, object>(variablesState.values), currentChoices.Count);
					}
				} else if (command == "done" || command == "end") {
					container = null;
				} else if (command != null) {
					Execute(command);
				} else if (element.ValueKind == JsonValueKind.Number) {
					stack.Add(element.TryGetInt32(out var number) ? (object) number : element.GetDouble());
				} else if (element.ValueKind == JsonValueKind.True || element.ValueKind == JsonValueKind.False) {
					stack.Add(element.GetBoolean() ? 1 : 0);
				} else {
					Execute(element);
				}
			}
			return line.ToString();
		}

		private void Execute (string command) {
			if (command.StartsWith("^")) {
				text.Append(command, 1, command.Length - 1);
				return;
			}
			switch (command) {
				case "ev": case "/ev": case "nop": return;
				case "str": text = new StringBuilder(); return;
				case "/str": stack.Add(text.ToString()); text = null; return;
				case "pop": Pop(); return;
				case "void": stack.Add(Void); return;
				case "!": stack.Add(IsTrue(Pop()) ? 0 : 1); return;
				case "_": stack.Add(-(dynamic) Pop()); return;
			}
			dynamic b = Pop(), a = Pop();
			object result;
			switch (command) {
				case "+": result = a + b; break;
				case "-": result = a - b; break;
				case "*": result = a * b; break;
				case "/": result = a / b; break;
				case "%": result = a % b; break;
				case "==": result = a == b; break;
				case "!=": result = a != b; break;
				case ">": result = a > b; break;
				case "<": result = a < b; break;
				case ">=": result = a >= b; break;
				case "<=": result = a <= b; break;
				case "&&": result = IsTrue(a) && IsTrue(b); break;
				case "||": result = IsTrue(a) || IsTrue(b); break;
				default: throw new NotSupportedException("ink command " + command);
			}
			stack.Add(result is bool truth ? (truth ? 1 : 0) : result);
		}

		private void Execute (JsonElement element) {
			if (element.TryGetProperty("VAR=", out var name)) {
				variablesState.values[name.GetString()] = Pop();
			} else if (element.TryGetProperty("VAR?", out name)) {
				stack.Add(variablesState[name.GetString()]);
			} else if (element.TryGetProperty("x()", out name)) {
				externals[name.GetString()]();
				stack.Add(Void);
			} else if (element.TryGetProperty("->", out var path)) {
				if (!element.TryGetProperty("c", out _) || IsTrue(Pop())) {
					(container, index) = Resolve(path.GetString());
				}
			} else if (element.TryGetProperty("*", out path)) {
				var flags = element.GetProperty("flg").GetInt32();
				var shown = (flags & 1) == 0 || IsTrue(Pop());
				var choice = new Choice { text = (flags & 4) != 0 ? (string) Pop() : string.Empty };
				(choice.container, choice.index) = Resolve(path.GetString());
				if (shown) {
					currentChoices.Add(choice);
				}
			} else {
				throw new NotSupportedException("ink object " + element);
			}
		}

		/// <summary>
		/// An absolute path starts at the root; a relative one (".^") at the container that holds
		/// the element. A number is an index into the content; the last one points at that place.
		/// </summary>
		private (Container, int) Resolve (string path) {
			var parts = path.Split('.');
			var at = parts[0] == string.Empty ? container : root;
			for (int i = parts[0] == string.Empty ? 2 : 0; i < parts.Length; i++) {
				if (parts[i] == "^") {
					at = at.parent;
				} else if (int.TryParse(parts[i], out var place)) {
					if (i == parts.Length - 1) {
						return (at, place);
					}
					at = (Container) at.content[place];
				} else {
					at = at.named[parts[i]];
				}
			}
			return (at, 0);
		}

		private object Pop () {
			var value = stack.Last();
			stack.RemoveAt(stack.Count - 1);
			return value;
		}

		private static bool IsTrue (object value) {
			return value is string s ? s.Length > 0 : (dynamic) value != 0;
		}
	}
}
