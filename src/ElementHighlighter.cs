/*
 * Wraps a displayable element agenda so that a set of elements can be highlighted or unhighlighted
 * together. Criteria decides what AddElement does: in the default single mode each add replaces
 * the agenda's contents, and in multiple mode elements accumulate. Adding does not highlight
 * anything, so Hilite or Highlight(true) must be called afterwards. Empty clears the highlight
 * before emptying the agenda, and Dispose runs Empty and then disposes the agenda.
 */
using System;

using Bentley.DgnPlatformNET;
using Bentley.DgnPlatformNET.Elements;
using Bentley.MstnPlatformNET;

namespace Map.AddIn.WFS
{
    class ElementHighlighter : IDisposable
    {
        private ElementAgendaDisplayable elementAgenda_;

        public enum HighlightCriteria
        {
            SingleHighlight = 0,
            MultipleHighlight
        } ;

        private HighlightCriteria highlightCriteria_;

        public HighlightCriteria Criteria
        {
            get { return highlightCriteria_; }
            set { highlightCriteria_ = value; }
        }

        public ElementHighlighter()
        {
            elementAgenda_ = new ElementAgendaDisplayable();
            highlightCriteria_ = HighlightCriteria.SingleHighlight;
        }

        public void Hilite()
        {
            elementAgenda_.Hilite();
        }

        public void ClearHilite()
        {
            elementAgenda_.ClearHilite();
        }

        public void Highlight(bool on)
        {
            if (on)
                this.Hilite();
            else
                this.ClearHilite();
        }

        public void Empty()
        {
            // The highlight is cleared while the agenda still holds the elements, because after
            // emptying it no longer reaches them.
            elementAgenda_.ClearHilite();
            elementAgenda_.Empty(true);
        }

        public void Dispose()
        {
            Dispose(true);
            GC.SuppressFinalize(this);
        }

        protected virtual void Dispose(bool disposing)
        {
            if (disposing)
            {
                if (elementAgenda_ != null)
                {
                    Empty();
                    elementAgenda_.Dispose();
                }
            }
        }

        public void AddElement(Element el)
        {
            // In single mode the agenda's highlight is cleared and the agenda emptied first, so it
            // holds at most one element after the insert.
            if (highlightCriteria_ == HighlightCriteria.SingleHighlight)
                Empty();

            elementAgenda_.Insert(el, true);

        }

        public void RemoveElement(Element el)
        {
            // Invalidating the element marks it, so the next call drops its entry and leaves valid
            // entries in place.
            el.Invalidate();
            elementAgenda_.DropInvalidEntries(); // removes invalid elements only
        }
    }
}
