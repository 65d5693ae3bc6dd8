using System;

namespace Telerik.Windows.Controls.MaskedInput
{
    /// <summary>
    /// The text, caret and selection of a masked input before a key is handled, so that the key's
    /// handler can start from them or put them back.
    /// </summary>
    internal class StateSnapshot
    {
        private readonly RadMaskedInputBase owner;

        public StateSnapshot(RadMaskedInputBase owner)
        {
            this.owner = owner;
        }

        public int CaretIndex { get; set; }

        public int SelectionLength { get; set; }

        public string Text { get; set; }

        public void TakeSnapshot()
        {
            this.Text = this.owner.TextInternal;
            this.CaretIndex = this.owner.SelectionStart;
            this.SelectionLength = this.owner.SelectionLength;
        }

        public void RestoreSnapshot()
        {
            if (this.Text != null)
            {
                this.owner.TextInternal = this.Text;
            }

            this.owner.SelectionStart = this.CaretIndex;
            this.owner.SelectionLength = this.SelectionLength;
        }
    }

    /// <summary>
    /// Arguments of the mask change of a masked input.
    /// </summary>
    internal class MaskChangedEventArgs : EventArgs
    {
        public MaskChangedEventArgs(string oldMask, string newMask)
        {
            this.OldMask = oldMask;
            this.NewMask = newMask;
        }

        public string OldMask { get; private set; }

        public string NewMask { get; private set; }
    }

    /// <summary>
    /// A separator of the typed value: the characters that split it into parts.
    /// </summary>
    internal class Separator
    {
        public Separator(string token)
        {
            this.Token = token;
        }

        public string Token { get; private set; }
    }
}
