// Stand-in for SharePoint, which cannot run here: a plain in-memory model of the members that
// PdfFormHandler calls, so its receiver runs in the example host and the tests. The host builds
// the site and raises the events; nothing here is stored outside memory.
using System;
using System.Collections.Generic;

namespace Microsoft.SharePoint
{
    public class SPItemEventReceiver
    {
        public virtual void ItemAdded(SPItemEventProperties properties) { }

        public virtual void ItemUpdated(SPItemEventProperties properties) { }

        // As in SharePoint, firing is switched for the whole thread: while it is off, SharePoint
        // raises no events there. Update() raises none here (the host raises them).
        [ThreadStatic] private static bool eventFiringDisabled;

        public bool EventFiringEnabled => !eventFiringDisabled;

        protected void DisableEventFiring() { eventFiringDisabled = true; }

        protected void EnableEventFiring() { eventFiringDisabled = false; }
    }

    public class SPItemEventProperties
    {
        public SPListItem ListItem { get; set; }
    }

    public class SPWeb : IDisposable
    {
        public bool AllowUnsafeUpdates { get; set; }
        public Dictionary<string, SPRoleDefinition> RoleDefinitions { get; } = new Dictionary<string, SPRoleDefinition>();
        public SPUserCollection SiteUsers { get; } = new SPUserCollection();

        public void Dispose() { }
    }

    public class SPList
    {
        public SPList(SPWeb parentWeb) { ParentWeb = parentWeb; }

        public SPWeb ParentWeb { get; }
        public SPRoleAssignmentCollection RoleAssignments { get; } = new SPRoleAssignmentCollection();
    }

    public class SPField
    {
        public string Title { get; set; }
    }

    public class SPFieldCollection : List<SPField>
    {
        public bool ContainsField(string title) => Exists(column => column.Title == title);
    }

    public class SPFile
    {
        private readonly byte[] contents;

        public SPFile(byte[] contents) { this.contents = contents; }

        public byte[] OpenBinary() => (byte[])contents.Clone();
    }

    public class SPListItem
    {
        private readonly Dictionary<string, object> values = new Dictionary<string, object>();
        private SPRoleAssignmentCollection uniqueRoleAssignments;

        public SPListItem(SPList parentList) { ParentList = parentList; }

        public SPList ParentList { get; }
        public SPWeb Web => ParentList.ParentWeb;
        public SPFile File { get; set; }
        public SPFieldCollection Fields { get; } = new SPFieldCollection();
        public int ID => Convert.ToInt32(this["ID"]);

        // Setting a title the item lacks adds that column.
        public object this[string title]
        {
            get => values.TryGetValue(title, out object value) ? value : null;
            set
            {
                if (!Fields.ContainsField(title))
                    Fields.Add(new SPField { Title = title });
                values[title] = value;
            }
        }

        public bool HasUniqueRoleAssignments => uniqueRoleAssignments != null;

        // While the item inherits, its assignments are the library's.
        public SPRoleAssignmentCollection RoleAssignments => uniqueRoleAssignments ?? ParentList.RoleAssignments;

        public void BreakRoleInheritance(bool copyRoleAssignments)
        {
            uniqueRoleAssignments = new SPRoleAssignmentCollection();
            if (copyRoleAssignments)
                uniqueRoleAssignments.AddRange(ParentList.RoleAssignments);
        }

        // Values and assignments live in memory, so there is nothing more to save.
        public void Update() { }
    }

    public class SPPrincipal
    {
        public string Name { get; set; }
    }

    public class SPUser : SPPrincipal
    {
        public string LoginName { get; set; }
        public string Email { get; set; }
    }

    public class SPUserCollection : Dictionary<int, SPUser>
    {
        // Fails with KeyNotFoundException where the site has no such user.
        public SPUser GetByID(int id) => this[id];
    }

    public class SPRoleDefinition
    {
        public string Name { get; set; }
    }

    public class SPRoleAssignment
    {
        public SPRoleAssignment(string loginName, string email, string name, string notes)
        {
            Member = new SPUser { LoginName = loginName, Email = email, Name = name };
        }

        public SPPrincipal Member { get; }
        public List<SPRoleDefinition> RoleDefinitionBindings { get; } = new List<SPRoleDefinition>();
    }

    public class SPRoleAssignmentCollection : List<SPRoleAssignment>
    {
        public void Remove(SPPrincipal member) => RemoveAll(assignment => assignment.Member == member);
    }
}

namespace Microsoft.SharePoint.Utilities
{
    // PdfForm.cs imports this namespace; a type keeps it in the assembly.
    internal class SPUtility { }
}

namespace Microsoft.SharePoint.Workflow
{
    internal class SPWorkflow { }
}
