/*
 * Abstract base for GUI list entries that stand for either a report or a stat collection. It keeps
 * a display name and a completion flag that raise PropertyChanged, plus a full and a cropped form
 * of the name. Derived types call UpdateGuiNames to copy the wrapped item's name into all three
 * name properties. Later, UpdateCroppableStringSize shortens FullGuiName and writes the result
 * back as the display name. Entries sort by display name, and the virtual Is/Get pairs let callers
 * find the concrete kind without casting.
 */
using System;
using System.ComponentModel;
using ACE.CGCommon;
using ACE.ReportLib;

namespace ACE.ReportGui
{
    public abstract class ReportOrStatCollection : IComparable, INotifyPropertyChanged
    {
        #region Fields & Properties

        private string guiName;
        public string GuiName
        {
            get
            {
                return guiName;
            }
            set
            {
                guiName = value;
                onPropertyChanged(this, "GuiName");
            }
        }

        private bool complete;
        public bool Complete
        {
            get
            {
                return complete;
            }
            set
            {
                complete = value;
                onPropertyChanged(this, "Complete");
            }
        }

        public event PropertyChangedEventHandler PropertyChanged;
        private void onPropertyChanged(Object sender, string propertyName)
        {
            // With no subscribers the event is null, so it is only raised when someone is
            // listening.
            if (PropertyChanged != null)
            {
                this.PropertyChanged(sender, new PropertyChangedEventArgs(propertyName));
            }
        }

        #endregion

        /// <summary>
        /// FullGuiName and CroppedGuiName stay null until UpdateGuiNames runs, so cropping before
        /// that passes null names to the handler.
        /// </summary>
        public ReportOrStatCollection()
        {
            guiName = "";
            complete = true;
        }

        #region Report name croppable string format

        /// <summary>
        /// Only the overload taking explicit strings works; the one-argument overload throws, so
        /// the names must be passed in as UpdateCroppableStringSize does.
        /// </summary>
        private class HandleCroppableString : CanHandleACroppableName
        {
            public override void UpdateCroppableString(CheckIfStringLengthIsOkFunction IsStringLengthOk)
            {
                throw new Exception("Use the other UpdateCroppableString..");
            }

            public override void UpdateCroppableString(string fullName, ref string croppedName, CheckIfStringLengthIsOkFunction IsStringLengthOk)
            {
                base.UpdateCroppableString(fullName, ref croppedName, IsStringLengthOk);
            }
        }

        private HandleCroppableString croppableStringHandler = new HandleCroppableString();

        public string FullGuiName { get; set; }

        public string CroppedGuiName { get; set; }

        /// <summary>
        /// The handler adjusts the current cropped name against FullGuiName, using the callback to
        /// test lengths. The result goes to both CroppedGuiName and GuiName, so only GuiName raises
        /// PropertyChanged; FullGuiName is left as it was.
        /// </summary>
        public void UpdateCroppableStringSize(CheckIfStringLengthIsOkFunction IsStringLengthOk)
        {
            string croppedName = this.CroppedGuiName;
            croppableStringHandler.UpdateCroppableString(this.FullGuiName, ref croppedName, IsStringLengthOk);
            this.CroppedGuiName = this.GuiName = croppedName;
        }

        #endregion

        /// <summary>
        /// Ordering is the string comparison of GuiName values; any argument that is not a
        /// ReportOrStatCollection, null included, throws ArgumentException.
        /// </summary>
        public int CompareTo(Object obj)
        {
            if (obj is ReportOrStatCollection)
            {
                ReportOrStatCollection other = (ReportOrStatCollection)obj;
                return this.GuiName.CompareTo(other.GuiName);
            }
            else
                throw new ArgumentException("Object is not a TermBoxItem.");
        }

        /// <summary>
        /// Defaults say "none of these"; a subclass overrides the query and getter matching its
        /// kind, so a caller can test then fetch.
        /// </summary>
        public virtual Boolean IsReport() { return false; }
        public virtual Boolean IsStandardReport() { return false; }
        public virtual Boolean IsTailoredReport() { return false; }
        public virtual Boolean IsStatCollection() { return false; }

        public virtual Report GetReport() { return null; }
        public virtual StandardReport GetStandardReport() { return null; }
        public virtual TailoredReport GetTailoredReport() { return null; }
        public virtual StatCollection GetStatCollection() { return null; }

        #region Helper functions

        /// <summary>
        /// Sets all three names from the item, so any earlier cropping is discarded.
        /// </summary>
        protected void UpdateGuiNames(Report item)
        {
            this.GuiName = CroppedGuiName = FullGuiName = item.GuiName;
        }

        protected void UpdateGuiNames(StatCollection item)
        {
            this.GuiName = CroppedGuiName = FullGuiName = item.GuiName;
        }
        #endregion
    }
}
