/*
 * Splits a span of characters on one delimiter and returns each field as a slice of the original
 * text rather than a new string. MoveNext advances and sets Current, while ReadNext combines the
 * two and throws when no field remains. Skip discards fields without checking whether any remain.
 * As a ref struct it lives only on the stack, and GetEnumerator returns a copy so that foreach
 * works on it.
 */
using System;
using System.IO;

namespace PSCADtoIFC
{
    /// <summary>
    /// An enumerator designed to allow for the manipulation of textual data without allocating managed memory.
    /// </summary>
    public ref struct SplitEnumerator
    {
        private ReadOnlySpan<char> _span;
        private readonly char _delimiter;
        private ReadOnlySpan<char> _current;

        public SplitEnumerator(ReadOnlySpan<char> span, char delimiter)
        {
            _span = span;
            _delimiter = delimiter;
            _current = default;
        }

        public SplitEnumerator GetEnumerator() => this;

        /// <summary>
        /// Consecutive delimiters yield an empty field, but a trailing delimiter yields none. For
        /// example, a, tab, tab, b gives a, an empty field and b, while a followed by one tab gives
        /// only a.
        /// </summary>
        public bool MoveNext()
        {
            if (_span.IsEmpty)
                return false;

            var index = _span.IndexOf(_delimiter);

            if (index < 0)
            {
                Current = _span;
                _span = default;
                return true;
            }
            else
            {
                Current = _span.Slice(0, index);
                _span = _span.Slice(index + 1, _span.Length - (index + 1));
                return true;
            }
        }

        public ReadOnlySpan<char> Current
        {
            readonly get => _current; private set => _current = value;
        }

        public ReadOnlySpan<char> ReadNext()
        {
            if (!MoveNext()) throw new InternalBufferOverflowException();
            return Current;
        }

        /// <summary>
        /// Skips the next <paramref name="steps"/> tokens.
        /// </summary>
        /// <param name="steps"></param>
        public void Skip(int steps)
        {
            for (int i = 0; i < steps; i++) MoveNext();
        }

        public bool IsEmpty => _span.IsEmpty;
    }
}
