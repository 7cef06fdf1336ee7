using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Diagnostics.CodeAnalysis;

namespace Garnotix.Common.Commands {
    /// <summary>
    /// Manages commands so they could be executed, undone or redone.
    /// </summary>    
    public sealed class PolyCommandHistoryManager {

        /// <summary>
        /// Event fired when undo state has changed
        /// </summary>
        public event EventHandler UndoEnabledChanged;

        /// <summary>
        /// Event fired when redo state has changed
        /// </summary>
        public event EventHandler RedoEnabledChanged;

        /// <summary>
        /// Event fired when undo and redo stacks have changed.
        /// </summary>
        public event EventHandler StackContentChanged;            

        /// <summary>
        /// Gets a value indicating whether the undo operation is enabled or not
        /// </summary>
        public bool UndoEnabled {
            get {
                // Only the top command's Enabled state counts. While it is disabled, nothing
                // beneath it can be undone.
                return this.m_undoStack.Count > 0 && this.m_undoStack.Peek().Command.Enabled;
            }
        }

        /// <summary>
        /// Gets a value indicating whether the redo operation is enabled or not
        /// </summary>
        public bool RedoEnabled {
            get {
                return this.m_redoStack.Count > 0 && this.m_redoStack.Peek().Command.Enabled;
            }
        }
                
        /// <summary>
        /// Calls the undo operation of command that is on the top in the undo stack.
        /// </summary>
        public void Undo() {
            // Peek throws InvalidOperationException on an empty stack, so callers check
            // UndoEnabled first.
            PolyCommandUndoRedo command = this.m_undoStack.Peek().Command;
            // The snapshot taken at Add time is restored before the command undoes itself. If Undo
            // throws, both stacks stay unchanged, because the pop happens afterwards.
            command.ApplyUndoRedoData(this.m_undoStack.Peek().Parameter);
            command.Undo();

            // The moved command stops reporting to the undo handler and is subscribed to the redo
            // handler once it is the redo top.
            this.UnRegisterUndoEnabledEvents(command);
            if (this.m_redoStack.Count > 0) {
                this.UnRegisterRedoEnabledEvents(this.m_redoStack.Peek().Command);
            }

            this.m_redoStack.Push(this.m_undoStack.Pop());
            this.RegisterRedoEnabledEvents(command);
            if (this.m_undoStack.Count > 0) {
                this.RegisterUndoEnabledEvents(this.m_undoStack.Peek().Command);
            }

            // These checks run after the move, so the cached flags are compared against the new
            // stack tops.
            this.CheckUndoState();
            this.CheckRedoState();

            if (this.StackContentChanged != null) {
                this.StackContentChanged(this, EventArgs.Empty);
            }            
        }

        /// <summary>
        /// Calls the redo operation on command that is placed on the top in the redo stack.
        /// </summary>
        public void Redo() {
            PolyCommandUndoRedo command = this.m_redoStack.Peek().Command;
            // Each move reapplies the stored snapshot. The same data serves both the undo and the
            // redo of an entry.
            command.ApplyUndoRedoData(this.m_redoStack.Peek().Parameter);
            command.Redo();

            this.UnRegisterRedoEnabledEvents(command);

            if (this.m_undoStack.Count > 0) {
                this.UnRegisterUndoEnabledEvents(this.m_undoStack.Peek().Command);
            }

            this.m_undoStack.Push(this.m_redoStack.Pop());
            this.RegisterUndoEnabledEvents(command);
            if (this.m_redoStack.Count > 0) {
                this.RegisterRedoEnabledEvents(this.m_redoStack.Peek().Command);
            }

            this.CheckUndoState();
            this.CheckRedoState();

            if (this.StackContentChanged != null) {
                this.StackContentChanged(this, EventArgs.Empty);
            }            
        }

        /// <summary>
        /// Adds the command to the command history manager
        /// </summary>
        /// <param name="command">The command.</param>
        public void Add(PolyCommandUndoRedo command) {
            PolyCommandHistory history;
            history.Command = command;
            // Add is called after DoExecute, so the snapshot captures the state after execution.
            // Both struct fields must be set before the local can be pushed.
            history.Parameter = command.CloneUndoRedoData();
            if (this.m_undoStack.Count > 0) {
                this.UnRegisterUndoEnabledEvents(this.m_undoStack.Peek().Command);
            }
            this.m_undoStack.Push(history);

            this.RegisterUndoEnabledEvents(command);

            if (this.m_redoStack.Count > 0) {
                this.UnRegisterRedoEnabledEvents(this.m_redoStack.Peek().Command);
            }

            // A new action discards all redo history.
            this.m_redoStack.Clear();
            this.CheckRedoState();
            this.CheckUndoState();      

            if (this.StackContentChanged != null) {
                this.StackContentChanged(this, EventArgs.Empty);
            }            
        }

        /// <summary>
        /// Gets the names of the last undone commands
        /// </summary>
        /// <param name="commandCount">How many commands names should be returned</param>
        public ReadOnlyCollection<string> GetUndoCommandNames(Int32 commandCount) {
            return GetCommandNamesInStack(this.m_undoStack, commandCount);
        }

        /// <summary>
        /// Gets the names of the last redone commands
        /// </summary>
        /// <param name="commandCount">How many commands names should be returned</param> 
        public ReadOnlyCollection<string> GetRedoCommandNames(Int32 commandCount) {
            return GetCommandNamesInStack(this.m_redoStack, commandCount);
        }

        private readonly Stack<PolyCommandHistory> m_undoStack = new Stack<PolyCommandHistory>();
        private readonly Stack<PolyCommandHistory> m_redoStack = new Stack<PolyCommandHistory>();        
        /// <summary>
        /// These hold the last reported states, so CheckUndoState and CheckRedoState raise events
        /// only on a real transition. They start false to match empty stacks.
        /// </summary>
        private bool m_undoAble;
        private bool m_redoAble;        

        private void RegisterUndoEnabledEvents(PolyCommandUndoRedo commandUndo) {
            commandUndo.EnabledChanged += this.OnCommandUndoEnabledChanged;
        }

        private void UnRegisterUndoEnabledEvents(PolyCommandUndoRedo commandUndo) {
            commandUndo.EnabledChanged -= this.OnCommandUndoEnabledChanged;
        }

        private void RegisterRedoEnabledEvents(PolyCommandUndoRedo commandRedo) {
            commandRedo.EnabledChanged += this.OnCommandRedoEnabledChanged;
        }

        private void UnRegisterRedoEnabledEvents(PolyCommandUndoRedo commandRedo) {
            commandRedo.EnabledChanged -= this.OnCommandRedoEnabledChanged;
        }


        private void CheckUndoState() {
            if (this.UndoEnabled == this.m_undoAble) {
                return;
            }

            this.m_undoAble = this.UndoEnabled;
            if (this.UndoEnabledChanged != null) {
                this.UndoEnabledChanged(this, EventArgs.Empty);
            }            
        }

        private void CheckRedoState() {
            if (this.RedoEnabled == this.m_redoAble) {
                return;
            }

            this.m_redoAble = this.RedoEnabled;
            if (this.RedoEnabledChanged != null) {
                this.RedoEnabledChanged(this, EventArgs.Empty);
            }
        }

        private static ReadOnlyCollection<string> GetCommandNamesInStack(Stack<PolyCommandHistory> stack, int commandCount) {
            var names = new List<string>();

            // A Stack enumerates from the top, so the newest names come first.
            foreach (PolyCommandHistory history in stack) {
                names.Add(history.Command.DisplayName);
            }

            // A count larger than the stack returns every name; for example, 3 entries and a count
            // of 5 give 3 names. A negative count makes GetRange throw
            // ArgumentOutOfRangeException.
            return names.GetRange(0, Math.Min(names.Count, commandCount)).AsReadOnly();
        }

        /// <summary>
        /// Every EnabledChanged from a subscribed command is forwarded as is. Listeners re-read
        /// RedoEnabled instead of assuming it flipped. The cached flag follows, so the next
        /// CheckRedoState compares against the state the listeners have seen.
        /// </summary>
        private void OnCommandRedoEnabledChanged(object sender, EventArgs e) {
            this.m_redoAble = this.RedoEnabled;
            if (this.RedoEnabledChanged != null) {
                this.RedoEnabledChanged(this, e);
            }
        }

        private void OnCommandUndoEnabledChanged(object sender, EventArgs e) {
            this.m_undoAble = this.UndoEnabled;
            if (this.UndoEnabledChanged != null) {
                this.UndoEnabledChanged(this, e);
            }
        }

        /// <summary>
        /// This is a value type, so each stack holds its own copy of the command reference and the
        /// snapshot.
        /// </summary>
        private struct PolyCommandHistory {
            public PolyCommandUndoRedo Command;
            public object Parameter;            
        }
    }
}
