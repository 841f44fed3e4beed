/*
 * Evaluates a boolean predicate by recursive descent over the grammar: where is a predicate
 * followed by End; a predicate is expressions joined by Or; an expression is statements joined by
 * And; a statement is Not with a predicate, a bracketed predicate, or a leaf Statement. Subclasses
 * supply tokens through NextSymbol and the truth value of each leaf through Evaluate, while this
 * class combines them in _boolResult and keeps the lookahead in _symbol. A null result marks a
 * syntax or evaluation failure and every level returns at once when it sees it. The On* hooks and
 * their events let subclasses follow brackets, operators, short circuits, start and end as parsing
 * proceeds.
 */
using System;

namespace SourceCode.Data.Common
{
    /// <summary>
    /// Provides a basic implementation of a top-down parser.
    /// </summary>
    internal abstract class PredicateParser : IDisposable
    {
        #region Fields

        /// <summary>
        /// Protected because the base class never sets it; subclasses set it in their
        /// Dispose(bool).
        /// </summary>
        protected bool _disposed;
        /// <summary>
        /// Running result of the current level: true or false, or null after an error, which stops
        /// all enclosing levels.
        /// </summary>
        private bool?  _boolResult;
        /// <summary>
        /// Lookahead symbol; after each Do* method returns it holds the first symbol that method
        /// did not consume.
        /// </summary>
        private Symbol _symbol;

        #endregion

        #region Properties

        protected bool? Result
        {
            get
            {
                if (_disposed)
                    throw new ObjectDisposedException(this.ToString());

                return _boolResult; 
            }
            set 
            {
                if (_disposed)
                    throw new ObjectDisposedException(this.ToString());

                _boolResult = value; 
            }
        }

        protected Symbol CurrentSymbol
        {
            get
            {
                if (_disposed)
                    throw new ObjectDisposedException(this.ToString());

                return _symbol;
            }

            set
            {
                if (_disposed)
                    throw new ObjectDisposedException(this.ToString());

                _symbol = value;
            }
        }

        #endregion

        #region Private methods

        /// <summary>
        /// Generates the next terminal.
        /// </summary>
        protected abstract Symbol NextSymbol();

        /// <summary>
        /// Evaluates the current statement.
        /// </summary>
        protected abstract bool? Evaluate();

        #endregion

        #region Helper methods

        /// <summary>
        /// Starts with no symbol read and no result.
        /// </summary>
        protected PredicateParser()
        {
            _symbol = PredicateParser.Symbol.Unknown;
            _boolResult = null;
        }

        ~PredicateParser()
        {
            this.Dispose(false);
        }

        protected virtual bool? DoWhere()
        {
            if (_disposed)
                throw new ObjectDisposedException(this.ToString());

            OnStart();

            DoPredicate();
            // A failed predicate returns null without raising the end hook.
            if (_boolResult == null)
                return null;

            // Parsing must stop exactly on End; e.g. an unmatched ")" leaves EndBracket here and
            // is reported as expecting End.
            if (_symbol == Symbol.End)
            {
                OnEnd();
                return _boolResult;
            }

            HandleError(Symbol.End);
            _boolResult = null;
            return null;
        }

        protected virtual void DoPredicate()
        {
            if (_disposed)
                throw new ObjectDisposedException(this.ToString());

            DoExpression();
            if (_boolResult == null)
                return;

            // On a short circuit nothing here reads past the skipped operand, so an
            // OnShortCircuitOr override or handler must move CurrentSymbol beyond it; otherwise
            // the loop sees the same Or again.
            while (_symbol == Symbol.Or)
            {
                OnOr();
                if (_boolResult == true)
                    OnShortCircuitOr();
                else
                {
                    // The left side is false here, so the combined result equals the right side,
                    // e.g. false Or true gives true.
                    bool? left = _boolResult;
                    DoExpression();
                    if (_boolResult == null)
                        return;
                    _boolResult = _boolResult == true || left == true;
                }
            }
        }

        protected virtual void DoExpression()
        {
            if (_disposed)
                throw new ObjectDisposedException(this.ToString());

            DoStatement();
            if (_boolResult == null)
                return;

            while (_symbol == Symbol.And)
            {
                OnAnd();
                // Mirrors the Or loop: a false left side short-circuits and the hook must advance
                // the lookahead past the skipped operand.
                if (_boolResult == true)
                {
                    bool? left = _boolResult;
                    DoStatement();
                    if (_boolResult == null)
                        return;
                    // The left side is true here, so the combined result equals the right side.
                    _boolResult = _boolResult == true && left == true;
                }
                else
                    OnShortCircuitAnd();
            }
        }

        protected virtual void DoStatement()
        {
            if (_disposed)
                throw new ObjectDisposedException(this.ToString());

            // Each statement reads a fresh symbol, which also consumes the And or Or that led
            // here.
            CurrentSymbol = NextSymbol();
            if (_symbol == Symbol.Not)
            {
                // Not raises the bracket hooks around a nested predicate; no closing bracket is
                // required and the lookahead left by that predicate is kept.
                OnStartBracket();
                DoPredicate();
                OnEndBracket();
            }
            else if (_symbol == Symbol.StartBracket)
            {
                OnStartBracket();
                DoPredicate();
                if (_symbol == Symbol.EndBracket)
                {
                    OnEndBracket();
                    // Reads past ")" so the enclosing And/Or loop sees the next operator.
                    CurrentSymbol = NextSymbol();
                }
                else
                {
                    HandleError(Symbol.EndBracket);
                    _boolResult = null;
                }
            }
            else if (_symbol == Symbol.Statement)
            {
                // A null from Evaluate ends parsing without reading further symbols.
                _boolResult = Evaluate();
                if (_boolResult == null)
                    return;
                CurrentSymbol = NextSymbol();
            }
            else
            {
                HandleError(Symbol.Statement);
                _boolResult = null;
            }
        }

        #endregion

        #region Event handling

        /// <summary>
        /// Tokens returned by NextSymbol; Unknown is the state before the first read.
        /// </summary>
        protected enum Symbol
        {
            Unknown,
            Not,
            StartBracket,
            EndBracket,
            Statement,
            Or,		// Or = Union = Disjunction
            And,	// And = Intersection = Conjunction
            End
        }

        /// <summary>
        /// Each event is raised only by its matching On* method, with fresh EventArgs, and only
        /// when it has a subscriber.
        /// </summary>
        protected event EventHandler StartBracketEvent;
        protected event EventHandler EndBracketEvent;
        protected event EventHandler AndEvent;
        protected event EventHandler OrEvent;
        protected event EventHandler ShortCircuitOrEvent;
        protected event EventHandler ShortCircuitAndEvent;
        protected event EventHandler StartEvent;
        protected event EventHandler EndEvent;

        protected virtual void OnStartBracket()
        {
            if (_disposed)
                throw new ObjectDisposedException(this.ToString());

            if (StartBracketEvent != null)
                StartBracketEvent(this, new EventArgs());
        }

        protected virtual void OnEndBracket()
        {
            if (_disposed)
                throw new ObjectDisposedException(this.ToString());

            if (EndBracketEvent != null)
                EndBracketEvent(this, new EventArgs());
        }

        protected virtual void OnAnd() 
        {
            if (_disposed)
                throw new ObjectDisposedException(this.ToString());

            if (AndEvent != null) 
                AndEvent(this, new EventArgs()); 
        }

        protected virtual void OnOr()  
        { 
            if (_disposed)
                throw new ObjectDisposedException(this.ToString());

            if (OrEvent != null)
                OrEvent(this, new EventArgs()); 
        }

        protected virtual void OnShortCircuitOr() 
        {
            if (_disposed)
                throw new ObjectDisposedException(this.ToString());

            if (ShortCircuitOrEvent != null) 
                ShortCircuitOrEvent(this, new EventArgs()); 
        }

        protected virtual void OnShortCircuitAnd() 
        {
            if (_disposed)
                throw new ObjectDisposedException(this.ToString());

            if (ShortCircuitAndEvent != null) 
                ShortCircuitAndEvent(this, new EventArgs()); 
        }

        protected virtual void OnStart() 
        {
            if (_disposed)
                throw new ObjectDisposedException(this.ToString());

            if (StartEvent != null) 
                StartEvent(this, new EventArgs()); 
        }

        protected virtual void OnEnd() 
        {
            if (_disposed)
                throw new ObjectDisposedException(this.ToString());

            if (EndEvent != null) 
                EndEvent(this, new EventArgs()); 
        }

        #endregion

        /// <summary>
        /// The base version only checks disposal; overrides can report which symbol was expected,
        /// and callers set the result to null after it.
        /// </summary>
        protected virtual void HandleError(Symbol expectedSymbol)
        {
            if (_disposed)
                throw new ObjectDisposedException(this.ToString());
        }

        #region Dispose methods

        /// <summary>
        /// Runs subclass cleanup and skips the finalizer, which would otherwise call
        /// Dispose(false).
        /// </summary>
        public void Dispose()
        {
            Dispose(true);
            System.GC.SuppressFinalize(this);
        }

        protected abstract void Dispose(bool disposing);

        #endregion
    }
}
