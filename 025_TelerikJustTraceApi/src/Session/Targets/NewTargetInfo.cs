/*
 * Describes an application to be launched: file, arguments, caption and working folder, on top of
 * the base target fields.
 */
using System;

namespace Telerik.JustTrace.Api.Session.Targets
{
   
    /// <summary>
    /// Provides information about a new application that is being launched.
    /// </summary>
    public class NewTargetInfo : TargetInfoBase
    {
        public NewTargetInfo()
        {            
        }

        protected NewTargetInfo(NewTargetInfo info)
        {
            this.CopyFrom(info);
        }

        /// <summary>
        /// Copies the base fields first, then the four launch settings; Clone relies on this
        /// through the protected copy constructor.
        /// </summary>
        public void CopyFrom(NewTargetInfo info)
        {
            base.CopyFrom(info);

            this.Filename = info.Filename;
            this.Arguments = info.Arguments;
            this.Caption = info.Caption;
            this.WorkingFolder = info.WorkingFolder;
        }

        public override object Clone()
        {
            return new NewTargetInfo(this);
        }

        public override bool IsExisting
        {
            get
            {
                return false;
            }
        }

        public override TargetType Type
        {
            // Reported as Unknown for every new application.
            get { return TargetType.Unknown; }
        }

        /// <summary>
        /// Settable so that TargetFactory can assign the id of a process it was given.
        /// </summary>
        public override int ProcessId { get; set; }

        #region AppInfo Properties   

        public string Filename { get; set; }

        public string Arguments { get; set; }

        public string Caption { get; set; }

        public string WorkingFolder { get; set; }

        #endregion
    }
}
