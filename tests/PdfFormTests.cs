/*
 * Tests drive the PdfForm receiver through the in-memory SharePoint model. Form builds a PDF with
 * iTextSharp text fields, Program.NewItem wraps it in a library item whose library has four role
 * groups, and each test raises ItemAdded or ItemUpdated directly, then checks the item's columns,
 * name and role assignments. Event firing is a thread-static flag in that model, so a handler that
 * left it off would carry over to later tests on the same thread.
 */
using System.IO;
using System.Linq;
using iTextSharp.text;
using iTextSharp.text.pdf;
using Microsoft.SharePoint;
using PdfFormHandler;
using PdfFormHandler.Example;
using Xunit;

public class PdfFormTests
{
    // A PDF form with one text field per name and value pair.
    private static byte[] Form(params string[] namesAndValues)
    {
        MemoryStream stream = new MemoryStream();
        Document document = new Document();
        PdfWriter writer = PdfWriter.GetInstance(document, stream);
        document.Open();
        // iTextSharp refuses to close a document with no pages, so a blank paragraph gives the
        // form a page.
        document.Add(new Paragraph(" "));
        // i steps by 2, so each field sits 40 points below the last: i=2 gives a box from y 660 to
        // 680.
        for (int i = 0; i < namesAndValues.Length; i += 2)
            writer.AddAnnotation(new TextField(writer, new Rectangle(50, 700 - 20 * i, 250, 720 - 20 * i), namesAndValues[i]) { Text = namesAndValues[i + 1] }.GetTextField());
        document.Close();
        return stream.ToArray();
    }

    private static SPListItem Added(params string[] columns)
    {
        SPListItem item = Program.NewItem(Form("First Name", "Jane", "Last Name", "Doe"), "form.pdf", columns);
        new PdfForm().ItemAdded(new SPItemEventProperties { ListItem = item });
        return item;
    }

    [Fact]
    public void ItemAdded_copies_form_fields_and_renames_the_item()
    {
        // An empty or stale pdf_ column is expected to take the form value, while one with no
        // matching field keeps its own value.
        SPListItem item = Added("pdf_First_x0020_Name=", "PDF_Last__Name=old", "pdf_Middle_x0020_Name=kept", "Employee=7;#Jane Doe");

        Assert.Equal("Jane", item["pdf_First_x0020_Name"]);
        Assert.Equal("Doe", item["PDF_Last__Name"]);
        Assert.Equal("kept", item["pdf_Middle_x0020_Name"]);
        // For ID 1 the name joins "Document", the ID and the GUID without braces.
        Assert.Equal("Document_-_1_-_" + item["GUID"].ToString().Trim('{', '}') + ".pdf", item["Name"]);
    }

    [Fact]
    public void ItemAdded_keeps_full_control_and_approve_and_grants_the_employee_contribute()
    {
        SPListItem item = Added("Employee=7;#Jane Doe");

        Assert.True(item.HasUniqueRoleAssignments);
        // Members and Visitors go, user 7 gets Contribute, and the library keeps all 4
        // assignments.
        Assert.Equal(new[] { "Owners: Full Control", "Approvers: Approve", "Jane Doe: Contribute" }, item.RoleAssignments.Select(Program.Describe));
        Assert.Equal(4, item.ParentList.RoleAssignments.Count);
    }

    [Fact]
    public void ItemAdded_with_no_such_employee_still_prunes_and_reports_it()
    {
        SPListItem item = Program.NewItem(Form("First Name", "Jane"), "form.pdf", "Employee=5;#Nobody");

        // User 5 is not among the site users; pruning and the reset of AllowUnsafeUpdates are
        // still expected.
        Assert.Throws<System.InvalidOperationException>(() => new PdfForm().ItemAdded(new SPItemEventProperties { ListItem = item }));
        Assert.Equal(new[] { "Owners: Full Control", "Approvers: Approve" }, item.RoleAssignments.Select(Program.Describe));
        Assert.False(item.Web.AllowUnsafeUpdates);
    }

    [Fact]
    public void A_corrupt_pdf_fails_the_event_and_leaves_event_firing_on()
    {
        SPItemEventProperties properties = new SPItemEventProperties { ListItem = Program.NewItem(new byte[] { 1, 2, 3 }, "bad.pdf") };

        Assert.Throws<IOException>(() => new PdfForm().ItemAdded(properties));
        Assert.True(new PdfForm().EventFiringEnabled);
        Assert.Throws<IOException>(() => new PdfForm().ItemUpdated(properties));
        Assert.True(new PdfForm().EventFiringEnabled);
    }

    [Theory]
    [InlineData("Approval Status=2", "Janet")]
    [InlineData("Approval Status=0", "Jane")]
    [InlineData("Other=0", "Janet")]
    public void ItemUpdated_copies_again_unless_approval_status_is_0_or_1(string status, string expected)
    {
        SPListItem item = Added("pdf_First_x0020_Name=", "Employee=7;#Jane Doe", status);
        item["Name"] = "renamed.pdf";
        item.File = new SPFile(Form("First Name", "Janet"));

        new PdfForm().ItemUpdated(new SPItemEventProperties { ListItem = item });

        Assert.Equal(expected, item["pdf_First_x0020_Name"]);
        // When the copy is skipped, the manual rename is expected to survive.
        Assert.Equal(expected == "Jane", item["Name"].Equals("renamed.pdf"));
    }
}
