// Example host: does SharePoint's part for PdfForm on the in-memory stand-in (stubs/SharePoint).
// It builds one site and one library item holding FORM.pdf, raises ItemAdded, then ItemUpdated
// for each later PDF, and prints the item after each event.
// dotnet run --project example -- FORM.pdf [LATER.pdf ...] [TITLE=VALUE ...]
using System;
using System.IO;
using System.Linq;
using Microsoft.SharePoint;

namespace PdfFormHandler.Example
{
    public static class Program
    {
        public static void Main(string[] args)
        {
            string[] pdfs = args.Where(arg => !arg.Contains('=')).ToArray();
            SPListItem item = NewItem(File.ReadAllBytes(pdfs[0]), Path.GetFileName(pdfs[0]), args.Where(arg => arg.Contains('=')).ToArray());
            PdfForm receiver = new PdfForm();
            SPItemEventProperties properties = new SPItemEventProperties { ListItem = item };

            receiver.ItemAdded(properties);
            Print("ItemAdded " + pdfs[0], item);
            foreach (string pdf in pdfs.Skip(1))
            {
                item.File = new SPFile(File.ReadAllBytes(pdf));
                receiver.ItemUpdated(properties);
                Print("ItemUpdated " + pdf, item);
            }
        }

        // A site with users 7 and 9, and one item of its library; each "TITLE=VALUE" sets a column.
        public static SPListItem NewItem(byte[] pdf, string fileName, params string[] columns)
        {
            SPWeb web = new SPWeb();
            web.SiteUsers.Add(7, new SPUser { LoginName = "site\\jdoe", Email = "jdoe@example.org", Name = "Jane Doe" });
            web.SiteUsers.Add(9, new SPUser { LoginName = "site\\jroe", Email = "jroe@example.org", Name = "John Roe" });

            SPList library = new SPList(web);
            foreach (string[] group in new[] { new[] { "Owners", "Full Control" }, new[] { "Approvers", "Approve" }, new[] { "Members", "Contribute" }, new[] { "Visitors", "Read" } })
            {
                web.RoleDefinitions[group[1]] = new SPRoleDefinition { Name = group[1] };
                SPRoleAssignment assignment = new SPRoleAssignment(group[0], string.Empty, group[0], string.Empty);
                assignment.RoleDefinitionBindings.Add(web.RoleDefinitions[group[1]]);
                library.RoleAssignments.Add(assignment);
            }

            SPListItem item = new SPListItem(library) { File = new SPFile(pdf) };
            item["ID"] = 1;
            item["GUID"] = Guid.NewGuid().ToString("B").ToUpper();
            item["Name"] = fileName;
            item["Content Type"] = "Document";
            foreach (string column in columns)
                item[column.Substring(0, column.IndexOf('='))] = column.Substring(column.IndexOf('=') + 1);
            return item;
        }

        private static void Print(string title, SPListItem item)
        {
            Console.WriteLine("== " + title);
            foreach (SPField field in item.Fields)
                Console.WriteLine(field.Title + ": " + item[field.Title]);
            foreach (SPRoleAssignment assignment in item.RoleAssignments)
                Console.WriteLine(Describe(assignment));
        }

        // "member: binding, ..." as the example prints a role assignment.
        public static string Describe(SPRoleAssignment assignment) =>
            assignment.Member.Name + ": " + string.Join(", ", assignment.RoleDefinitionBindings.Select(definition => definition.Name));
    }
}
