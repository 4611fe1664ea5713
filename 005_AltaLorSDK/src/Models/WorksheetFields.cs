/*
 * Describes one worksheet field with label, hint, display and export settings, and forms a tree:
 * Parent holds the parent's id, ParentNavigation the parent object, and InverseParentNavigation
 * the children, starting empty.
 */
using System;
using System.Collections.Generic;

namespace AltaLor.SDK.Models
{
    public partial class WorksheetFields
    {
        public WorksheetFields()
        {
            InverseParentNavigation = new HashSet<WorksheetFields>();
        }

        public bool ExportOnly { get; set; }
        public string ExportType { get; set; }
        public int? MaxListLength { get; set; }
        public Guid FieldId { get; set; }
        public string FieldHint { get; set; }
        public string DisplayAs { get; set; }
        public string Label { get; set; }
        /// <summary>
        /// Parent and Order may be null, so a field can have no parent id or no position, and this
        /// id is set independently of ParentNavigation.
        /// </summary>
        public Guid? Parent { get; set; }
        public int? Order { get; set; }
        public string DbObject { get; set; }
        public string DbField { get; set; }

        public virtual WorksheetFields ParentNavigation { get; set; }
        public virtual ICollection<WorksheetFields> InverseParentNavigation { get; set; }
    }
}
