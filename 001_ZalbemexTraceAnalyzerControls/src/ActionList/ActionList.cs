/*
 * Groups several tool strip items under named commands so that one Action keeps their enabled
 * state, image and click handler in step. ActionList maps each command name to an Action. Its
 * indexer creates an empty Action for a missing name, so callers can look up and configure a
 * command before any items are attached. Items added later through Action.Add pick up the current
 * enabled state, image and remembered handler.
 */
using System;
using System.Collections.Generic;

using System.Windows.Forms;

namespace Zalbemex.TraceAnalyzer.Controls.ActionList {
    public class Action {
        private EventHandler _clickHandler;
        private System.Drawing.Image _image;
        private List<ToolStripItem> _items = new List<ToolStripItem>();
        /// <summary>
        /// The given items are stored as they are; their Enabled, Image and Click stay untouched
        /// until the matching property or event is set.
        /// </summary>
        public Action(ToolStripItem[] items) {
            for (int i = 0; i < items.Length; i++) {
                _items.Add(items[i]);
            }
        }

        public void Add(ToolStripItem item) {
            // An item already in the list is ignored, so adding it twice never doubles its click
            // subscription.
            if (_items.IndexOf(item) == -1) {
                this._items.Add(item);
                item.Enabled = this.Enabled;
                if (_clickHandler != null) {
                    item.Click += _clickHandler;
                }
                if (_image != null) {
                    item.Image = _image;
                }
            }
        }
        public void Remove(ToolStripItem item) {
            this._items.Remove(item);
            item.Click -= this._clickHandler;
        }

        private bool _enabled = true;
        public bool Enabled {
            get {
                return this._enabled;
            }
            set {
                this._enabled = value;
                for (int i = 0; i < _items.Count; i++) {
                    _items[i].Enabled = value;
                }
            }
        }
        public event EventHandler Click {
            add {
                // Only the last handler added is remembered for items added later; earlier
                // handlers stay on the items present when they were added.
                this._clickHandler = value;
                foreach (ToolStripItem item in _items) {
                    item.Click += value;
                }
            }
            remove {
                // Removing the remembered handler stops it reaching items added later.
                if (this._clickHandler == value) {
                    this._clickHandler = null;
                }
                foreach (ToolStripItem item in _items) {
                    item.Click -= value;
                }
            }
        }
        public System.Drawing.Image Image {
            get {
                return _image;
            }
            set {
                if (_image == value)
                    return;
                _image = value;
                for (int i = 0; i < _items.Count; i++) {
                    _items[i].Image = value;
                }
            }
        }
    }

    public class ActionList {
        public void AddAction(string commandName, ToolStripItem[] items, EventHandler handler) {
            Action action = new Action(items);
            action.Click += handler;
            // Dictionary.Add throws on a name already used, so each command name can be registered
            // once; the indexer reaches an existing command.
            this._commands.Add(commandName, action);
        }

        public void Clear() {
            _commands.Clear();
        }

        public void AddAction(string commandName, ToolStripItem[] items) {
            this._commands.Add(commandName, new Action(items));
        }
        private Dictionary<string, Action> _commands = new Dictionary<string, Action>();
        public Action this[string commandName] {
            get {
                // A missing name gets an empty Action, so reading an unknown command returns a
                // usable object and registers that name, after which AddAction with it throws.
                if (!_commands.ContainsKey(commandName))
                    _commands.Add(commandName, new Action(new ToolStripItem[] { }));
                return _commands[commandName];
            }
        }
    }
}
