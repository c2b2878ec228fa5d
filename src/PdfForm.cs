using System;
using System.Xml;
using System.Collections.Generic;
using System.Security.Permissions;
using Microsoft.SharePoint;
using Microsoft.SharePoint.Utilities;
using Microsoft.SharePoint.Workflow;
using iTextSharp.text.pdf;
using iTextSharp.text;

namespace PdfFormHandler
{
    public class PdfForm : SPItemEventReceiver
    {
        public override void ItemAdded(SPItemEventProperties properties)
        {
            // Event firing is off while the item is rewritten, so item.Update() inside does not
            // raise ItemUpdated on this receiver again. It is turned back on even when this throws.
            base.ItemAdded(properties);
            this.DisableEventFiring();
            try
            {
                UpdateItemProperties(properties);
                SetPermissions(properties);
            }
            finally
            {
                this.EnableEventFiring();
            }
        }      

        public override void ItemUpdated(SPItemEventProperties properties)
        {
            base.ItemUpdated(properties);

            // -999 stands for a list without an "Approval Status" field, so such items are always
            // re-synced.
            short approvalStatus = -999;

            if (properties.ListItem.Fields.ContainsField("Approval Status"))
                approvalStatus = System.Convert.ToInt16(properties.ListItem["Approval Status"].ToString());

            // Items whose approval status is 0 or 1 keep their current column values and name.
            // Every other status, or no status field, re-copies them.
            if (approvalStatus != 0 && approvalStatus != 1)
            {
                this.DisableEventFiring();
                try
                {
                    UpdateItemProperties(properties);
                }
                finally
                {
                    this.EnableEventFiring();
                }
            }
        }

        private void UpdateItemProperties(SPItemEventProperties properties)
        {

            // Assign our list item to a variable            
            SPListItem item = properties.ListItem;

            SPFile currentFile = properties.ListItem.File;
            byte[] binaryContents = currentFile.OpenBinary();
            
            iTextSharp.text.pdf.PdfReader pdfReader = new iTextSharp.text.pdf.PdfReader(binaryContents, null);

            //An acrofield is basically a form on a form
            iTextSharp.text.pdf.AcroFields pdfFormFields = pdfReader.AcroFields;

            bool changesWereMade = false;

            // Loop through our item fields and copy the matching pdf form values into them

            foreach (SPField field in item.Fields)
            {
                string strFieldName = "";
                string strFieldContents = "";
                // The "pdf_" prefix is matched case-insensitively. A title of exactly "pdf_" gives
                // an empty form field name.
                if (field.Title.Length >= 4 && field.Title.Substring(0, 4).ToLower() == "pdf_")
                {                  
                    // "pdf_First_x0020_Name" becomes "First Name", and "pdf_Last__Name" becomes
                    // "Last Name".
                    strFieldName = field.Title.Substring(4, field.Title.Length - 4).Replace("_x0020_", " ").Replace("__", " ");

                    strFieldContents = pdfFormFields.GetField(strFieldName);

                    // A null value means the form has no field of that name, so the column keeps
                    // its value.
                    if (strFieldContents != null)
                    {
                        // Only differing values are written, so an unchanged form causes no
                        // item.Update().
                        if (item[field.Title] == null || item[field.Title].ToString() != strFieldContents)
                        {
                            item[field.Title] = strFieldContents;
                            changesWereMade = true;
                        }
                    }
                }

            }

            // For content type "Leave Form", ID 12, GUID {AB-CD} and name "form.pdf", this gives
            // "Leave Form - 12 - AB-CD", and then "Leave_Form_-_12_-_AB-CD.pdf": the file keeps
            // its extension.
            string newName = item["Content Type"].ToString() + " - " + item["ID"].ToString() + " - " + item["GUID"].ToString().Replace("{","").Replace("}","");
            newName = newName.Replace(" ", "_") + System.IO.Path.GetExtension(item["Name"].ToString());

            if (item["Name"].ToString() != newName)
            {
                item["Name"] = newName;
                changesWereMade = true;
            }

            if (changesWereMade)
            {                
                item.Update();
            }           
        }

        private void SetPermissions(SPItemEventProperties properties)
        {
            string errorLog = "";

            try
            {
                // reference to the web for the library permissions
                SPWeb pWeb;
                pWeb = properties.ListItem.ParentList.ParentWeb;

                // BreakRoleInheritance(true) copies the inherited assignments onto the item. The
                // loop below then prunes them.
                if (!properties.ListItem.HasUniqueRoleAssignments)
                {
                    // Create unique role assignment on form
                    properties.ListItem.BreakRoleInheritance(true);
                    properties.ListItem.Update();
                }

                // Clear old permissions
                pWeb.AllowUnsafeUpdates = true;
                bool updateNeeded = true;
                bool removedBindings = false;

                // Removing an assignment during the foreach would break the enumeration. Each pass
                // removes at most one assignment and starts again, until a pass finds nothing to
                // remove.
                while (updateNeeded)
                {
                    updateNeeded = false;

                    foreach (SPRoleAssignment roleAssignment in properties.ListItem.RoleAssignments)
                    {
                        // loop through all role bindings
                        bool removeAssignment = true;
                        foreach (SPRoleDefinition spd in roleAssignment.RoleDefinitionBindings)
                        {

                            // An assignment is kept if any of its bindings is "Full Control" or
                            // "Approve". All other assignments are removed.
                            if (spd.Name == "Full Control")
                            {
                                removeAssignment = false;
                            }

                            if (spd.Name == "Approve")
                            {
                                removeAssignment = false;
                            }

                        }


                        if (removeAssignment)
                        {
                            updateNeeded = true;
                            properties.ListItem.RoleAssignments.Remove(roleAssignment.Member);
                            removedBindings = true;
                            break;
                        }

                    }
                }

                if (removedBindings)
                {
                    properties.ListItem.Update();
                }


                // Retrieve user instance by SPUserID but first, we have to find the ID

                SPUser pUser = pWeb.SiteUsers.GetByID(System.Convert.ToInt32(properties.ListItem["Employee"].ToString().Substring(0, properties.ListItem["Employee"].ToString().IndexOf(";"))));
                SPRoleAssignment ra = new SPRoleAssignment(pUser.LoginName, pUser.Email, pUser.Name, string.Empty); // create role assignment object
                SPRoleDefinition roleDefinition = properties.ListItem.Web.RoleDefinitions["Contribute"]; // created contribute variable           
                ra.RoleDefinitionBindings.Add(roleDefinition); // created the role definition

                // This inner catch lets a failed grant still reach Update(), so the pruned
                // assignments are saved.
                try
                {
                    properties.ListItem.RoleAssignments.Add(ra); // only works if the system actually has the necessary roles.
                }
                catch (Exception pEx)
                {
                    errorLog = errorLog + "Permission not set, reason: " + pEx.Message + "List Item Id: " + properties.ListItem.ID;
                }

                properties.ListItem.Update();
            }
            catch (Exception pEx)
            {
                errorLog = errorLog + "Permission not set, reason: " + pEx.Message + "List Item Id: " + properties.ListItem.ID;
            }
            finally
            {
                // The web belongs to the event's context, so it is not disposed here.
                properties.ListItem.Web.AllowUnsafeUpdates = false;
            }

            // The pruned assignments stay saved, but a failure is reported to the host.
            if (errorLog != "")
                throw new InvalidOperationException(errorLog);
        }
    }
}
