namespace EldaRix.Properties {
    
    
    [global::System.Runtime.CompilerServices.CompilerGeneratedAttribute()]
    [global::System.CodeDom.Compiler.GeneratedCodeAttribute("Microsoft.VisualStudio.Editors.SettingsDesigner.SettingsSingleFileGenerator", "11.0.0.0")]
    internal sealed partial class Settings : global::System.Configuration.ApplicationSettingsBase {
        
        private static Settings defaultInstance = ((Settings)(global::System.Configuration.ApplicationSettingsBase.Synchronized(new Settings())));

        public static Settings Default {
            get {
                return defaultInstance;
            }
        }
        
        [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
        [global::System.Configuration.ApplicationScopedSettingAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("&Yes")]
        public string Text_General_YesButton {
            get {
                return ((string)(this["Text_General_YesButton"]));
            }
        }
        
        [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
        [global::System.Configuration.ApplicationScopedSettingAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("&No")]
        public string Text_General_NoButton {
            get {
                return ((string)(this["Text_General_NoButton"]));
            }
        }
        
        [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
        [global::System.Configuration.ApplicationScopedSettingAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("&Cancel")]
        public string Text_General_CancelButton {
            get {
                return ((string)(this["Text_General_CancelButton"]));
            }
        }
        
        [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
        [global::System.Configuration.ApplicationScopedSettingAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("&Help")]
        public string Text_General_HelpButton {
            get {
                return ((string)(this["Text_General_HelpButton"]));
            }
        }
        
        [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
        [global::System.Configuration.ApplicationScopedSettingAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("Don\'t show this message again.")]
        public string Text_Forms_Message_DontShowAgain {
            get {
                return ((string)(this["Text_Forms_Message_DontShowAgain"]));
            }
        }
        
        [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
        [global::System.Configuration.ApplicationScopedSettingAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("&OK")]
        public string Text_General_OKButton {
            get {
                return ((string)(this["Text_General_OKButton"]));
            }
        }
        
        [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
        [global::System.Configuration.ApplicationScopedSettingAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("Save Changes?")]
        public string Text_Forms_SaveDialog_Title {
            get {
                return ((string)(this["Text_Forms_SaveDialog_Title"]));
            }
        }
        
        [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
        [global::System.Configuration.ApplicationScopedSettingAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("Save changes to the following items?")]
        public string Text_Forms_SaveDialog_Headline {
            get {
                return ((string)(this["Text_Forms_SaveDialog_Headline"]));
            }
        }
        
        [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
        [global::System.Configuration.ApplicationScopedSettingAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("&Yes - Save Selected")]
        public string Text_Forms_SaveDialog_SaveButton {
            get {
                return ((string)(this["Text_Forms_SaveDialog_SaveButton"]));
            }
        }
        
        [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
        [global::System.Configuration.ApplicationScopedSettingAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("&No - Discard All")]
        public string Text_Forms_SaveDialog_DontSaveButton {
            get {
                return ((string)(this["Text_Forms_SaveDialog_DontSaveButton"]));
            }
        }
        
        [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
        [global::System.Configuration.ApplicationScopedSettingAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("Reattach View")]
        public string Text_Forms_DetachedForm_ReattachToolTip {
            get {
                return ((string)(this["Text_Forms_DetachedForm_ReattachToolTip"]));
            }
        }
        
        [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
        [global::System.Configuration.ApplicationScopedSettingAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("Cancel \'Always Above Main Window\' mode")]
        public string Text_Forms_DetachedForm_WhenDockedToolTip {
            get {
                return ((string)(this["Text_Forms_DetachedForm_WhenDockedToolTip"]));
            }
        }
        
        [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
        [global::System.Configuration.ApplicationScopedSettingAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("Set \'Always Above Main Window\' mode")]
        public string Text_Forms_DetachedForm_WhenFloatingToolTip {
            get {
                return ((string)(this["Text_Forms_DetachedForm_WhenFloatingToolTip"]));
            }
        }
        
        [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
        [global::System.Configuration.ApplicationScopedSettingAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("Close View")]
        public string Text_Controls_TabStrip_CloseToolTip {
            get {
                return ((string)(this["Text_Controls_TabStrip_CloseToolTip"]));
            }
        }
        
        [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
        [global::System.Configuration.ApplicationScopedSettingAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("Detach View")]
        public string Text_Controls_TabStrip_DetachToolTip {
            get {
                return ((string)(this["Text_Controls_TabStrip_DetachToolTip"]));
            }
        }
        
        [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
        [global::System.Configuration.ApplicationScopedSettingAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("Scroll Left")]
        public string Text_Controls_TabStrip_ScrollLeft {
            get {
                return ((string)(this["Text_Controls_TabStrip_ScrollLeft"]));
            }
        }
        
        [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
        [global::System.Configuration.ApplicationScopedSettingAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("Scroll Right")]
        public string Text_Controls_TabStrip_ScrollRight {
            get {
                return ((string)(this["Text_Controls_TabStrip_ScrollRight"]));
            }
        }
        
        [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
        [global::System.Configuration.ApplicationScopedSettingAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("Copy to clipboard")]
        public string Text_Forms_WebReport_Copy {
            get {
                return ((string)(this["Text_Forms_WebReport_Copy"]));
            }
        }
        
        [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
        [global::System.Configuration.ApplicationScopedSettingAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("Save")]
        public string Text_Forms_WebReport_Save {
            get {
                return ((string)(this["Text_Forms_WebReport_Save"]));
            }
        }
        
        [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
        [global::System.Configuration.ApplicationScopedSettingAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("Print")]
        public string Text_Forms_WebReport_Print {
            get {
                return ((string)(this["Text_Forms_WebReport_Print"]));
            }
        }
        
        [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
        [global::System.Configuration.ApplicationScopedSettingAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("Email")]
        public string Text_Forms_WebReport_Mail {
            get {
                return ((string)(this["Text_Forms_WebReport_Mail"]));
            }
        }
        
        [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
        [global::System.Configuration.ApplicationScopedSettingAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("Contents copied to clipboard.")]
        public string Text_Forms_WebReport_CopyComplete {
            get {
                return ((string)(this["Text_Forms_WebReport_CopyComplete"]));
            }
        }
        
        [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
        [global::System.Configuration.ApplicationScopedSettingAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("Failed to save this file. Please check the filename and retry. Windows returne" +
            "d the error: ")]
        public string Text_General_FileSaveFailure {
            get {
                return ((string)(this["Text_General_FileSaveFailure"]));
            }
        }
        
        [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
        [global::System.Configuration.ApplicationScopedSettingAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("Web Page files (*.htm)|*.htm|All files (*.*)|*.*")]
        public string Text_General_WebPageOnlyFileFilter {
            get {
                return ((string)(this["Text_General_WebPageOnlyFileFilter"]));
            }
        }
        
        [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
        [global::System.Configuration.ApplicationScopedSettingAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("Send Email")]
        public string Text_Forms_SendEmail_Title {
            get {
                return ((string)(this["Text_Forms_SendEmail_Title"]));
            }
        }
        
        [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
        [global::System.Configuration.ApplicationScopedSettingAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("Please fill in the details for the email. The selected data will be sent as an " +
            "attachment.")]
        public string Text_Forms_SendEmail_Header {
            get {
                return ((string)(this["Text_Forms_SendEmail_Header"]));
            }
        }
        
        [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
        [global::System.Configuration.ApplicationScopedSettingAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("&Send")]
        public string Text_Forms_SendEmail_Send {
            get {
                return ((string)(this["Text_Forms_SendEmail_Send"]));
            }
        }
        
        [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
        [global::System.Configuration.ApplicationScopedSettingAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("From:")]
        public string Text_Forms_SendEmail_From {
            get {
                return ((string)(this["Text_Forms_SendEmail_From"]));
            }
        }
        
        [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
        [global::System.Configuration.ApplicationScopedSettingAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("To:")]
        public string Text_Forms_SendEmail_To {
            get {
                return ((string)(this["Text_Forms_SendEmail_To"]));
            }
        }
        
        [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
        [global::System.Configuration.ApplicationScopedSettingAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("Subject")]
        public string Text_Forms_SendEmail_Subject {
            get {
                return ((string)(this["Text_Forms_SendEmail_Subject"]));
            }
        }
        
        [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
        [global::System.Configuration.ApplicationScopedSettingAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("Failed to email this data. Please check your email settings and retry. Windows r" +
            "eturned the error: ")]
        public string Text_General_EmailFailure {
            get {
                return ((string)(this["Text_General_EmailFailure"]));
            }
        }
        
        [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
        [global::System.Configuration.ApplicationScopedSettingAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("Email Setup...")]
        public string Text_Forms_EmailSetup_Title {
            get {
                return ((string)(this["Text_Forms_EmailSetup_Title"]));
            }
        }
        
        [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
        [global::System.Configuration.ApplicationScopedSettingAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("To send email directly from this application, you need to provide the followin" +
            "g details about your (POP3/SMTP) email account.")]
        public string Text_Forms_EmailSetup_Header {
            get {
                return ((string)(this["Text_Forms_EmailSetup_Header"]));
            }
        }
        
        [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
        [global::System.Configuration.ApplicationScopedSettingAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("Hint: You can find these details in your email client program. For example, in Outlook®\r\n 2003, go to the \'Tools\' menu, \'Email Accounts...\'.  Select \'View or change existing accounts\'.  Select the account and click \'Change\'.")]
        public string Text_Forms_EmailSetup_Hint {
            get {
                return ((string)(this["Text_Forms_EmailSetup_Hint"]));
            }
        }
        
        [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
        [global::System.Configuration.ApplicationScopedSettingAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("Your email address:")]
        public string Text_Forms_EmailSetup_Address {
            get {
                return ((string)(this["Text_Forms_EmailSetup_Address"]));
            }
        }
        
        [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
        [global::System.Configuration.ApplicationScopedSettingAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("Outgoing mail server (SMTP):")]
        public string Text_Forms_EmailSetup_OutgoingServer {
            get {
                return ((string)(this["Text_Forms_EmailSetup_OutgoingServer"]));
            }
        }
        
        [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
        [global::System.Configuration.ApplicationScopedSettingAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("My mail server requires authentication.")]
        public string Text_Forms_EmailSetup_RequireAuthentication {
            get {
                return ((string)(this["Text_Forms_EmailSetup_RequireAuthentication"]));
            }
        }
        
        [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
        [global::System.Configuration.ApplicationScopedSettingAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("User name:")]
        public string Text_Forms_EmailSetup_UserName {
            get {
                return ((string)(this["Text_Forms_EmailSetup_UserName"]));
            }
        }
        
        [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
        [global::System.Configuration.ApplicationScopedSettingAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("Password:")]
        public string Text_Forms_EmailSetup_Password {
            get {
                return ((string)(this["Text_Forms_EmailSetup_Password"]));
            }
        }
        
        [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
        [global::System.Configuration.ApplicationScopedSettingAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("Port:")]
        public string Text_Forms_EmailSetup_Port {
            get {
                return ((string)(this["Text_Forms_EmailSetup_Port"]));
            }
        }
        
        [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
        [global::System.Configuration.ApplicationScopedSettingAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("Setup...")]
        public string Text_Forms_SendEmail_Setup {
            get {
                return ((string)(this["Text_Forms_SendEmail_Setup"]));
            }
        }
        
        [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
        [global::System.Configuration.ApplicationScopedSettingAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("Additional message:")]
        public string Text_Forms_SendMail_Message {
            get {
                return ((string)(this["Text_Forms_SendMail_Message"]));
            }
        }
        
        [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
        [global::System.Configuration.ApplicationScopedSettingAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("Please enter a valid address for your email.")]
        public string Text_Forms_EmailSetup_IllegalAddress {
            get {
                return ((string)(this["Text_Forms_EmailSetup_IllegalAddress"]));
            }
        }
        
        [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
        [global::System.Configuration.ApplicationScopedSettingAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("You must enter an outgoing server name or I.P. address.")]
        public string Text_Forms_EmailSetup_IllegalServer {
            get {
                return ((string)(this["Text_Forms_EmailSetup_IllegalServer"]));
            }
        }
        
        [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
        [global::System.Configuration.ApplicationScopedSettingAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("The port number must be 0 to 255. 25 is the usual port number.")]
        public string Text_Forms_EmailSetup_IllegalPort {
            get {
                return ((string)(this["Text_Forms_EmailSetup_IllegalPort"]));
            }
        }
        
        [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
        [global::System.Configuration.ApplicationScopedSettingAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("If your server requires authentication, you must enter a valid user-name and pa" +
            "ssword.")]
        public string Text_Forms_EmailSetup_IllegalAuthentication {
            get {
                return ((string)(this["Text_Forms_EmailSetup_IllegalAuthentication"]));
            }
        }
        
        [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
        [global::System.Configuration.ApplicationScopedSettingAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("Make sure the email address(es) that you are sending to are valid. Multiple emai" +
            "l addresses should be seperated with semi-colons ( ; ).")]
        public string Text_Forms_SendEmail_IllegalRecipients {
            get {
                return ((string)(this["Text_Forms_SendEmail_IllegalRecipients"]));
            }
        }

        [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
        [global::System.Configuration.ApplicationScopedSettingAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("My mail server requires SSL encryption.")]
        public string Text_Forms_EmailSetup_RequiresEncryption
        {
            get
            {
                return ((string)(this["Text_Forms_EmailSetup_RequiresEncryption"]));
            }
        }
        
        [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
        [global::System.Configuration.ApplicationScopedSettingAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("Email")]
        public string Text_Forms_EmailProgress_Title {
            get {
                return ((string)(this["Text_Forms_EmailProgress_Title"]));
            }
        }
        
        [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
        [global::System.Configuration.ApplicationScopedSettingAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("Sending email...")]
        public string Text_Forms_EmailProgress_Header {
            get {
                return ((string)(this["Text_Forms_EmailProgress_Header"]));
            }
        }
        
        [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
        [global::System.Configuration.ApplicationScopedSettingAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("Description-")]
        public string Text_Forms_CustomFileDialog_Comment {
            get {
                return ((string)(this["Text_Forms_CustomFileDialog_Comment"]));
            }
        }
        
        [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
        [global::System.Configuration.ApplicationScopedSettingAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("Last Read-")]
        public string Text_Forms_CustomFileDialog_LastRead {
            get {
                return ((string)(this["Text_Forms_CustomFileDialog_LastRead"]));
            }
        }
        
        [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
        [global::System.Configuration.ApplicationScopedSettingAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("Last Write-")]
        public string Text_Forms_CustomFileDialog_LastWrite {
            get {
                return ((string)(this["Text_Forms_CustomFileDialog_LastWrite"]));
            }
        }
        
        [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
        [global::System.Configuration.ApplicationScopedSettingAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("Read Only")]
        public string Text_Forms_CustomFileDialog_ReadOnly {
            get {
                return ((string)(this["Text_Forms_CustomFileDialog_ReadOnly"]));
            }
        }
        
        [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
        [global::System.Configuration.ApplicationScopedSettingAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("What do you want to do?")]
        public string Text_Forms_OptionsListBox_OptionGroup {
            get {
                return ((string)(this["Text_Forms_OptionsListBox_OptionGroup"]));
            }
        }
        
        [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
        [global::System.Configuration.ApplicationScopedSettingAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("Further help")]
        public string Text_Forms_OptionsListBox_HelpGroup {
            get {
                return ((string)(this["Text_Forms_OptionsListBox_HelpGroup"]));
            }
        }
        
        [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
        [global::System.Configuration.ApplicationScopedSettingAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("ECU")]
        public string Text_General_ECU {
            get {
                return ((string)(this["Text_General_ECU"]));
            }
        }
        
        [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
        [global::System.Configuration.ApplicationScopedSettingAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("on")]
        public string Text_General_PortLinkWord {
            get {
                return ((string)(this["Text_General_PortLinkWord"]));
            }
        }
        
        [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
        [global::System.Configuration.ApplicationScopedSettingAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("Templates")]
        public string Text_Forms_SearchTemplate_Title {
            get {
                return ((string)(this["Text_Forms_SearchTemplate_Title"]));
            }
        }
        
        [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
        [global::System.Configuration.ApplicationScopedSettingAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("Searching template database...")]
        public string Text_Forms_SearchTemplate_Header {
            get {
                return ((string)(this["Text_Forms_SearchTemplate_Header"]));
            }
        }
        
        [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
        [global::System.Configuration.ApplicationScopedSettingAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("The closest matching template file found for the {0} is \'{1}\'.")]
        public string Text_Forms_TemplateOption_BadTemplate_Header {
            get {
                return ((string)(this["Text_Forms_TemplateOption_BadTemplate_Header"]));
            }
        }
        
        [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
        [global::System.Configuration.ApplicationScopedSettingAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("This template is a bad match for this device because")]
        public string Text_Forms_TemplateOption_BadTemplate_Bad {
            get {
                return ((string)(this["Text_Forms_TemplateOption_BadTemplate_Bad"]));
            }
        }
        
        [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
        [global::System.Configuration.ApplicationScopedSettingAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("This template is a very bad match for this device because")]
        public string Text_Forms_TemplateOption_BadTemplate_VeryBad {
            get {
                return ((string)(this["Text_Forms_TemplateOption_BadTemplate_VeryBad"]));
            }
        }
        
        [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
        [global::System.Configuration.ApplicationScopedSettingAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("it is for the wrong hardware version/variant")]
        public string Text_Forms_TemplateOption_BadTemplate_BadVariant {
            get {
                return ((string)(this["Text_Forms_TemplateOption_BadTemplate_BadVariant"]));
            }
        }
        
        [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
        [global::System.Configuration.ApplicationScopedSettingAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("it is for a much earlier version of ECU software")]
        public string Text_Forms_TemplateOption_BadTemplate_MuchEarlierFirmware {
            get {
                return ((string)(this["Text_Forms_TemplateOption_BadTemplate_MuchEarlierFirmware"]));
            }
        }
        
        [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
        [global::System.Configuration.ApplicationScopedSettingAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("it is for a later version of ECU software")]
        public string Text_Forms_TemplateOption_BadTemplate_LaterFirmware {
            get {
                return ((string)(this["Text_Forms_TemplateOption_BadTemplate_LaterFirmware"]));
            }
        }
        
        [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
        [global::System.Configuration.ApplicationScopedSettingAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("it is in a previous-generation file format")]
        public string Text_Forms_TemplateOption_BadTemplate_BadFormat {
            get {
                return ((string)(this["Text_Forms_TemplateOption_BadTemplate_BadFormat"]));
            }
        }
        
        [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
        [global::System.Configuration.ApplicationScopedSettingAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("Check the web for more templates (recommended).")]
        public string Text_Forms_TemplateOption_Web {
            get {
                return ((string)(this["Text_Forms_TemplateOption_Web"]));
            }
        }
        
        [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
        [global::System.Configuration.ApplicationScopedSettingAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("Manually select a template file.")]
        public string Text_Forms_TemplateOption_Browse {
            get {
                return ((string)(this["Text_Forms_TemplateOption_Browse"]));
            }
        }
        
        [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
        [global::System.Configuration.ApplicationScopedSettingAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("Use this template anyway.")]
        public string Text_Forms_TemplateOption_UseAnyway {
            get {
                return ((string)(this["Text_Forms_TemplateOption_UseAnyway"]));
            }
        }
        
        [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
        [global::System.Configuration.ApplicationScopedSettingAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("Exclude this ECU from the current project.")]
        public string Text_Forms_TemplateOption_Disable {
            get {
                return ((string)(this["Text_Forms_TemplateOption_Disable"]));
            }
        }
        
        [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
        [global::System.Configuration.ApplicationScopedSettingAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("What is a Device Template (file)?")]
        public string Text_Forms_TemplateHelp_WhatIs {
            get {
                return ((string)(this["Text_Forms_TemplateHelp_WhatIs"]));
            }
        }
        
        [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
        [global::System.Configuration.ApplicationScopedSettingAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("What are the potential problems when using a badly matching Device Template fil" +
            "e?")]
        public string Text_Forms_TemplateHelp_Risk {
            get {
                return ((string)(this["Text_Forms_TemplateHelp_Risk"]));
            }
        }
        
        [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
        [global::System.Configuration.ApplicationScopedSettingAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("it is for an earlier version of ECU software")]
        public string Text_Forms_TemplateOption_BadTemplate_EarlierFirmware {
            get {
                return ((string)(this["Text_Forms_TemplateOption_BadTemplate_EarlierFirmware"]));
            }
        }
        
        [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
        [global::System.Configuration.ApplicationScopedSettingAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("This template is not an ideal match for this device because")]
        public string Text_Forms_TemplateOption_BadTemplate_NotIdeal {
            get {
                return ((string)(this["Text_Forms_TemplateOption_BadTemplate_NotIdeal"]));
            }
        }
        
        [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
        [global::System.Configuration.ApplicationScopedSettingAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("No suitable template files could be found for the {0}. A matching template file" +
            " is required to use the device with this software.")]
        public string Text_Forms_TemplateOption_NoTemplate_Header {
            get {
                return ((string)(this["Text_Forms_TemplateOption_NoTemplate_Header"]));
            }
        }
        
        [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
        [global::System.Configuration.ApplicationScopedSettingAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("Zoom In")]
        public string Text_Controls_Zoomable_ZoomIn {
            get {
                return ((string)(this["Text_Controls_Zoomable_ZoomIn"]));
            }
        }
        
        [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
        [global::System.Configuration.ApplicationScopedSettingAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("Zoom Out")]
        public string Text_Controls_Zoomable_ZoomOut {
            get {
                return ((string)(this["Text_Controls_Zoomable_ZoomOut"]));
            }
        }
        
        [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
        [global::System.Configuration.ApplicationScopedSettingAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("Zoom Into Area")]
        public string Text_Controls_Zoomable_ZoomArea {
            get {
                return ((string)(this["Text_Controls_Zoomable_ZoomArea"]));
            }
        }
        
        [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
        [global::System.Configuration.ApplicationScopedSettingAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("Reset View")]
        public string Text_Controls_Zoomable_Reset {
            get {
                return ((string)(this["Text_Controls_Zoomable_Reset"]));
            }
        }
        
        [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
        [global::System.Configuration.UserScopedSettingAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("Zoom slider")]
        public string Text_Controls_Zoomable_Zoom {
            get {
                return ((string)(this["Text_Controls_Zoomable_Zoom"]));
            }
            set {
                this["Text_Controls_Zoomable_Zoom"] = value;
            }
        }
        
        [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
        [global::System.Configuration.ApplicationScopedSettingAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("Toolbox")]
        public string Text_Controls_FlowChart_Toolbox {
            get {
                return ((string)(this["Text_Controls_FlowChart_Toolbox"]));
            }
        }
        
        [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
        [global::System.Configuration.ApplicationScopedSettingAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("Item properties")]
        public string Text_Controls_FlowChart_ItemProperties {
            get {
                return ((string)(this["Text_Controls_FlowChart_ItemProperties"]));
            }
        }
        
        [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
        [global::System.Configuration.ApplicationScopedSettingAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("Data Source/Sink")]
        public string Text_Controls_FlowChart_Primitive_Pin {
            get {
                return ((string)(this["Text_Controls_FlowChart_Primitive_Pin"]));
            }
        }
        
        [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
        [global::System.Configuration.ApplicationScopedSettingAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("Channel")]
        public string Text_Controls_FlowChart_Primitive_Dial {
            get {
                return ((string)(this["Text_Controls_FlowChart_Primitive_Dial"]));
            }
        }
        
        [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
        [global::System.Configuration.ApplicationScopedSettingAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("Setting")]
        public string Text_Controls_FlowChart_Primitive_Switch {
            get {
                return ((string)(this["Text_Controls_FlowChart_Primitive_Switch"]));
            }
        }
        
        [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
        [global::System.Configuration.ApplicationScopedSettingAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("1-1 Table")]
        public string Text_Controls_FlowChart_Primitive_Chart2D {
            get {
                return ((string)(this["Text_Controls_FlowChart_Primitive_Chart2D"]));
            }
        }
        
        [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
        [global::System.Configuration.ApplicationScopedSettingAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("2-1 Table")]
        public string Text_Controls_FlowChart_Primitive_Table3D {
            get {
                return ((string)(this["Text_Controls_FlowChart_Primitive_Table3D"]));
            }
        }
        
        [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
        [global::System.Configuration.ApplicationScopedSettingAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("Process")]
        public string Text_Controls_FlowChart_Primitive_Process {
            get {
                return ((string)(this["Text_Controls_FlowChart_Primitive_Process"]));
            }
        }
        
        [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
        [global::System.Configuration.ApplicationScopedSettingAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("Primitives")]
        public string Text_Controls_FlowChart_Primitive {
            get {
                return ((string)(this["Text_Controls_FlowChart_Primitive"]));
            }
        }
        
        [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
        [global::System.Configuration.ApplicationScopedSettingAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("Link")]
        public string Text_Controls_FlowChart_Primitive_Link {
            get {
                return ((string)(this["Text_Controls_FlowChart_Primitive_Link"]));
            }
        }
        
        [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
        [global::System.Configuration.ApplicationScopedSettingAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("Link Splitter / Joiner")]
        public string Text_Controls_FlowChart_Primitive_Splitter {
            get {
                return ((string)(this["Text_Controls_FlowChart_Primitive_Splitter"]));
            }
        }
        
        [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
        [global::System.Configuration.ApplicationScopedSettingAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("Hyperlink")]
        public string Text_Controls_FlowChart_Primitive_Hyperlink {
            get {
                return ((string)(this["Text_Controls_FlowChart_Primitive_Hyperlink"]));
            }
        }
        
        [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
        [global::System.Configuration.ApplicationScopedSettingAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("New Free Item")]
        public string Text_Controls_FlowChart_EditMode_AddFree {
            get {
                return ((string)(this["Text_Controls_FlowChart_EditMode_AddFree"]));
            }
        }
        
        [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
        [global::System.Configuration.ApplicationScopedSettingAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("New Connected Item")]
        public string Text_Controls_FlowChart_EditMode_AddConnected {
            get {
                return ((string)(this["Text_Controls_FlowChart_EditMode_AddConnected"]));
            }
        }
        
        [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
        [global::System.Configuration.ApplicationScopedSettingAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("New Link")]
        public string Text_Controls_FlowChart_EditMode_AddLink {
            get {
                return ((string)(this["Text_Controls_FlowChart_EditMode_AddLink"]));
            }
        }
        
        [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
        [global::System.Configuration.ApplicationScopedSettingAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("Select Items")]
        public string Text_Controls_FlowChart_EditMode_Select {
            get {
                return ((string)(this["Text_Controls_FlowChart_EditMode_Select"]));
            }
        }
        
        [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
        [global::System.Configuration.ApplicationScopedSettingAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("Searching for online files...")]
        public string Text_Forms_SearchWebFolder_Header {
            get {
                return ((string)(this["Text_Forms_SearchWebFolder_Header"]));
            }
        }
        
        [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
        [global::System.Configuration.ApplicationScopedSettingAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("Web Search...")]
        public string Text_Forms_SearchWebFolder_Title {
            get {
                return ((string)(this["Text_Forms_SearchWebFolder_Title"]));
            }
        }
        
        [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
        [global::System.Configuration.ApplicationScopedSettingAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("Checking online files...")]
        public string Text_Forms_SearchWebFolder_Header2 {
            get {
                return ((string)(this["Text_Forms_SearchWebFolder_Header2"]));
            }
        }
        
        [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
        [global::System.Configuration.ApplicationScopedSettingAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("Please wait...")]
        public string Text_General_PleaseWait {
            get {
                return ((string)(this["Text_General_PleaseWait"]));
            }
        }
        
        [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
        [global::System.Configuration.ApplicationScopedSettingAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("Loading templates.")]
        public string Text_Forms_LoadTemplate_Header {
            get {
                return ((string)(this["Text_Forms_LoadTemplate_Header"]));
            }
        }
        
        [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
        [global::System.Configuration.ApplicationScopedSettingAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("The template file \'{0}\' selected for the {1} contains errors. Using this templat" +
            "e file may cause exceptions and other incorrect software behavior. ")]
        public string Text_Forms_TemplateOption_ErrorTemplate_Header {
            get {
                return ((string)(this["Text_Forms_TemplateOption_ErrorTemplate_Header"]));
            }
        }
        
        [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
        [global::System.Configuration.ApplicationScopedSettingAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("Show error log for template (technical support use only).")]
        public string Text_Forms_TemplateOption_ErrorLog {
            get {
                return ((string)(this["Text_Forms_TemplateOption_ErrorLog"]));
            }
        }
        
        [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
        [global::System.Configuration.ApplicationScopedSettingAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("The template file \'{0}\' is an invalid file or cannot be accessed.")]
        public string Text_Forms_TemplateOption_NullFileTemplate_Header {
            get {
                return ((string)(this["Text_Forms_TemplateOption_NullFileTemplate_Header"]));
            }
        }
        
        [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
        [global::System.Configuration.ApplicationScopedSettingAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("Refresh device status / disconnect / search again.")]
        public string Text_Forms_TemplateOption_Retry {
            get {
                return ((string)(this["Text_Forms_TemplateOption_Retry"]));
            }
        }
        
        [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
        [global::System.Configuration.ApplicationScopedSettingAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("Do you want to save the changes to this files description field?")]
        public string Text_Forms_CustomFileDialog_DescriptionSave {
            get {
                return ((string)(this["Text_Forms_CustomFileDialog_DescriptionSave"]));
            }
        }
        
        [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
        [global::System.Configuration.ApplicationScopedSettingAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("Failed to save changes to the description. This file may be inaccessable or you d" +
            "o not have permission to access this file.")]
        public string Text_Forms_CustomFileDialog_DescriptionSaveFail {
            get {
                return ((string)(this["Text_Forms_CustomFileDialog_DescriptionSaveFail"]));
            }
        }
        
        [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
        [global::System.Configuration.ApplicationScopedSettingAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("(Tip: When editing the description field,  use Ctrl+Return for new-lines or Ctrl+T" +
            "ab for tab-spaces.)")]
        public string Text_Forms_CustomFileDialog_DescriptionSaveHint {
            get {
                return ((string)(this["Text_Forms_CustomFileDialog_DescriptionSaveHint"]));
            }
        }
        
        [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
        [global::System.Configuration.ApplicationScopedSettingAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("Settings Explorer")]
        public string Text_Forms_SettingsExplorer_Title {
            get {
                return ((string)(this["Text_Forms_SettingsExplorer_Title"]));
            }
        }
        
        [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
        [global::System.Configuration.ApplicationScopedSettingAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("Settings for:")]
        public string Text_Forms_SettingsExplorer_SettingsFor {
            get {
                return ((string)(this["Text_Forms_SettingsExplorer_SettingsFor"]));
            }
        }
        
        [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
        [global::System.Configuration.ApplicationScopedSettingAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("System")]
        public string Text_General_MultiECU {
            get {
                return ((string)(this["Text_General_MultiECU"]));
            }
        }
        
        [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
        [global::System.Configuration.ApplicationScopedSettingAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("Single")]
        public string Text_General_1ECUPrefix {
            get {
                return ((string)(this["Text_General_1ECUPrefix"]));
            }
        }
        
        [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
        [global::System.Configuration.ApplicationScopedSettingAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("Dual")]
        public string Text_General_2ECUPrefix {
            get {
                return ((string)(this["Text_General_2ECUPrefix"]));
            }
        }
        
        [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
        [global::System.Configuration.ApplicationScopedSettingAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("Multiple")]
        public string Text_General_3orMoreECUPrefix {
            get {
                return ((string)(this["Text_General_3orMoreECUPrefix"]));
            }
        }
        
        [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
        [global::System.Configuration.ApplicationScopedSettingAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("Hardware Devices")]
        public string Text_Controls_DataExplorerList_ECUGroup {
            get {
                return ((string)(this["Text_Controls_DataExplorerList_ECUGroup"]));
            }
        }
        
        [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
        [global::System.Configuration.ApplicationScopedSettingAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("Data Files")]
        public string Text_Controls_DataExplorerList_FileGroup {
            get {
                return ((string)(this["Text_Controls_DataExplorerList_FileGroup"]));
            }
        }
        
        [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
        [global::System.Configuration.ApplicationScopedSettingAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("Device Templates")]
        public string Text_Controls_DataExplorerList_TemplateGroup {
            get {
                return ((string)(this["Text_Controls_DataExplorerList_TemplateGroup"]));
            }
        }
        
        [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
        [global::System.Configuration.ApplicationScopedSettingAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("...More devices")]
        public string Text_Controls_DataExplorerList_MoreECUs {
            get {
                return ((string)(this["Text_Controls_DataExplorerList_MoreECUs"]));
            }
        }
        
        [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
        [global::System.Configuration.ApplicationScopedSettingAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("...More data-files")]
        public string Text_Controls_DataExplorerList_MoreFiles {
            get {
                return ((string)(this["Text_Controls_DataExplorerList_MoreFiles"]));
            }
        }
        
        [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
        [global::System.Configuration.ApplicationScopedSettingAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("...More templates")]
        public string Text_Controls_DataExplorerList_MoreTemplates {
            get {
                return ((string)(this["Text_Controls_DataExplorerList_MoreTemplates"]));
            }
        }
        
        [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
        [global::System.Configuration.ApplicationScopedSettingAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("Tables and Settings")]
        public string Text_Forms_DataExplorer_Title {
            get {
                return ((string)(this["Text_Forms_DataExplorer_Title"]));
            }
        }
        
        [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
        [global::System.Configuration.ApplicationScopedSettingAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("&Open")]
        public string Text_General_OpenButton {
            get {
                return ((string)(this["Text_General_OpenButton"]));
            }
        }
        
        [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
        [global::System.Configuration.ApplicationScopedSettingAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("OFFLINE")]
        public string Text_General_RealtimeDemoModeText {
            get {
                return ((string)(this["Text_General_RealtimeDemoModeText"]));
            }
        }
        
        [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
        [global::System.Configuration.ApplicationScopedSettingAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("Searching project database...")]
        public string Text_Forms_SearchProject_Header {
            get {
                return ((string)(this["Text_Forms_SearchProject_Header"]));
            }
        }
        
        [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
        [global::System.Configuration.ApplicationScopedSettingAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("Projects")]
        public string Text_Forms_SearchProject_Title {
            get {
                return ((string)(this["Text_Forms_SearchProject_Title"]));
            }
        }
        
        [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
        [global::System.Configuration.ApplicationScopedSettingAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("Switch to the best project for this ECU (recommended).")]
        public string Text_Forms_ProjectOption_LoadBest {
            get {
                return ((string)(this["Text_Forms_ProjectOption_LoadBest"]));
            }
        }
        
        [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
        [global::System.Configuration.ApplicationScopedSettingAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("Create a new project for this ECU.")]
        public string Text_Forms_ProjectOption_CreateNew {
            get {
                return ((string)(this["Text_Forms_ProjectOption_CreateNew"]));
            }
        }
        
        [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
        [global::System.Configuration.ApplicationScopedSettingAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("Browse for a project file.")]
        public string Text_Forms_ProjectOption_Browse {
            get {
                return ((string)(this["Text_Forms_ProjectOption_Browse"]));
            }
        }
        
        [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
        [global::System.Configuration.ApplicationScopedSettingAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("Reassociate the current project with this ECU (advanced, requires project reloa" +
            "d).")]
        public string Text_Forms_ProjectOption_Reassociate {
            get {
                return ((string)(this["Text_Forms_ProjectOption_Reassociate"]));
            }
        }
        
        [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
        [global::System.Configuration.ApplicationScopedSettingAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("Add this ECU as an auxillary device for this project (advanced, multi-ECU syste" +
            "ms only).")]
        public string Text_Forms_ProjectOption_Auxillary {
            get {
                return ((string)(this["Text_Forms_ProjectOption_Auxillary"]));
            }
        }
        
        [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
        [global::System.Configuration.ApplicationScopedSettingAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("Refresh device status / disconnect / search again.")]
        public string Text_Forms_ProjectOption_Retry {
            get {
                return ((string)(this["Text_Forms_ProjectOption_Retry"]));
            }
        }
        
        [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
        [global::System.Configuration.ApplicationScopedSettingAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("Exclude this ECU from the current project.")]
        public string Text_Forms_ProjectOption_Disable {
            get {
                return ((string)(this["Text_Forms_ProjectOption_Disable"]));
            }
        }
        
        [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
        [global::System.Configuration.ApplicationScopedSettingAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("The {0} is not associated with the current project.")]
        public string Text_Forms_ProjectOption_HeaderWithCurrentProject {
            get {
                return ((string)(this["Text_Forms_ProjectOption_HeaderWithCurrentProject"]));
            }
        }
        
        [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
        [global::System.Configuration.ApplicationScopedSettingAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("There is a better project available for this ECU.")]
        public string Text_Forms_ProjectOption_BetterProjectHeader {
            get {
                return ((string)(this["Text_Forms_ProjectOption_BetterProjectHeader"]));
            }
        }
        
        [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
        [global::System.Configuration.ApplicationScopedSettingAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("What is a Project (file)?")]
        public string Text_Forms_ProjectHelp_WhatIs {
            get {
                return ((string)(this["Text_Forms_ProjectHelp_WhatIs"]));
            }
        }
        
        [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
        [global::System.Configuration.ApplicationScopedSettingAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("Associate this ECU with the current project (requires project reload).")]
        public string Text_Forms_ProjectOption_Associate {
            get {
                return ((string)(this["Text_Forms_ProjectOption_Associate"]));
            }
        }
        
        [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
        [global::System.Configuration.ApplicationScopedSettingAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("This item must be saved.")]
        public string Text_Forms_SaveDialog_MustSave {
            get {
                return ((string)(this["Text_Forms_SaveDialog_MustSave"]));
            }
        }
        
        [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
        [global::System.Configuration.ApplicationScopedSettingAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("Automatically create a subfolder of the same name for this file (recommended). " +
            "")]
        public string Text_Forms_CustomFileDialog_SubFolderOption {
            get {
                return ((string)(this["Text_Forms_CustomFileDialog_SubFolderOption"]));
            }
        }
        
        [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
        [global::System.Configuration.ApplicationScopedSettingAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("#Hex")]
        public string Text_DataFormatSymbol_Hexadecimal {
            get {
                return ((string)(this["Text_DataFormatSymbol_Hexadecimal"]));
            }
        }
        
        [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
        [global::System.Configuration.ApplicationScopedSettingAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("#Dec")]
        public string Text_DataFormatSymbol_Decimal {
            get {
                return ((string)(this["Text_DataFormatSymbol_Decimal"]));
            }
        }
        
        [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
        [global::System.Configuration.ApplicationScopedSettingAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("#Bin")]
        public string Text_DataFormatSymbol_Binary {
            get {
                return ((string)(this["Text_DataFormatSymbol_Binary"]));
            }
        }
        
        [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
        [global::System.Configuration.ApplicationScopedSettingAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("#Oct")]
        public string Text_DataFormatSymbol_Octal {
            get {
                return ((string)(this["Text_DataFormatSymbol_Octal"]));
            }
        }
        
        [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
        [global::System.Configuration.ApplicationScopedSettingAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("\"msb->lsb\"")]
        public string Text_DataFormatSymbol_Ascii {
            get {
                return ((string)(this["Text_DataFormatSymbol_Ascii"]));
            }
        }
        
        [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
        [global::System.Configuration.ApplicationScopedSettingAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("\"lsb->msb\"")]
        public string Text_DataFormatSymbol_ReverseAscii {
            get {
                return ((string)(this["Text_DataFormatSymbol_ReverseAscii"]));
            }
        }
        
        [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
        [global::System.Configuration.ApplicationScopedSettingAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("Realtime View")]
        public string Text_Documents_RealtimeView {
            get {
                return ((string)(this["Text_Documents_RealtimeView"]));
            }
        }
        
        [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
        [global::System.Configuration.ApplicationScopedSettingAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("Select/Move Items")]
        public string Text_Controls_FlowChartTool_SelectAndMove {
            get {
                return ((string)(this["Text_Controls_FlowChartTool_SelectAndMove"]));
            }
        }
        
        [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
        [global::System.Configuration.ApplicationScopedSettingAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("Select a Group of Items")]
        public string Text_Controls_FlowChartTool_GroupSelectItems {
            get {
                return ((string)(this["Text_Controls_FlowChartTool_GroupSelectItems"]));
            }
        }
        
        [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
        [global::System.Configuration.ApplicationScopedSettingAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("Add a New, Unconnected Item")]
        public string Text_Controls_FlowChartTool_NewFreeItem {
            get {
                return ((string)(this["Text_Controls_FlowChartTool_NewFreeItem"]));
            }
        }
        
        [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
        [global::System.Configuration.ApplicationScopedSettingAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("Add New Item as Input to Existing Item")]
        public string Text_Controls_FlowChartTool_NewItemAsInput {
            get {
                return ((string)(this["Text_Controls_FlowChartTool_NewItemAsInput"]));
            }
        }
        
        [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
        [global::System.Configuration.ApplicationScopedSettingAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("Add New Item as Output of Existing Item")]
        public string Text_Controls_FlowChartTool_NewItemAsOutput {
            get {
                return ((string)(this["Text_Controls_FlowChartTool_NewItemAsOutput"]));
            }
        }
        
        [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
        [global::System.Configuration.ApplicationScopedSettingAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("Delete Items")]
        public string Text_Controls_FlowChartTool_DeleteItems {
            get {
                return ((string)(this["Text_Controls_FlowChartTool_DeleteItems"]));
            }
        }
        
        [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
        [global::System.Configuration.ApplicationScopedSettingAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("Create New Group from Selected Items")]
        public string Text_Controls_FlowChartTool_GroupSelectedItems {
            get {
                return ((string)(this["Text_Controls_FlowChartTool_GroupSelectedItems"]));
            }
        }
        
        [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
        [global::System.Configuration.ApplicationScopedSettingAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("new")]
        public string Text_General_New {
            get {
                return ((string)(this["Text_General_New"]));
            }
        }
        
        [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
        [global::System.Configuration.ApplicationScopedSettingAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("Add New Link between Items")]
        public string Text_Controls_FlowChartTool_NewLink {
            get {
                return ((string)(this["Text_Controls_FlowChartTool_NewLink"]));
            }
        }
        
        [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
        [global::System.Configuration.ApplicationScopedSettingAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("Please create or select a project to use for the {0}.")]
        public string Text_Forms_ProjectOption_HeaderWithoutProject {
            get {
                return ((string)(this["Text_Forms_ProjectOption_HeaderWithoutProject"]));
            }
        }
        
        [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
        [global::System.Configuration.ApplicationScopedSettingAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("There is a matching project available for this ECU.")]
        public string Text_Forms_ProjectOption_ProjectAvailable {
            get {
                return ((string)(this["Text_Forms_ProjectOption_ProjectAvailable"]));
            }
        }
    }
}
