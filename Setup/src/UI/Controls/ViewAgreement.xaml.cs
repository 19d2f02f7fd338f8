/*
 * Shows the license text from an embedded RTF resource in the control's rich text box once the
 * control has loaded.
 */
using System;
using System.IO;
using System.Reflection;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Documents;
using Setup.Common;

namespace Setup.UI.Controls
{
    public partial class ViewAgreement : UserControl
    {
        #region CtorAndDtor

        public ViewAgreement()
        {
            InitializeComponent();
            LoadLicenseText();
        }

        #endregion CtorAndDtor

        #region PublicMethods

        /// <summary>
        /// Only subscribes to Loaded, so the text is read when the control loads and again on every
        /// later Loaded event, and each further call adds another handler. The TextRange spans the
        /// whole document, so Load replaces its content. A missing resource leaves the document as
        /// declared in markup.
        /// </summary>
        internal void LoadLicenseText()
        {
            Loaded += (o, e) =>
                          {
                              try
                              {
                                   using (Stream stream = Assembly.GetExecutingAssembly().GetManifestResourceStream(AppConstant.SOURCE_LICENSE_DE))
                                  {
                                      TextRange textRange = new TextRange(richTextBox_License.Document.ContentStart, richTextBox_License.Document.ContentEnd);
                                      if (stream != null) textRange.Load(stream, DataFormats.Rtf);
                                  }
                              }
                              catch (Exception exception)
                              {
                                  LogManager.LogInfo("LoadLicenseText: " + exception.Message);
                              }

                          };
        }  

        #endregion PublicMethods
    }   
}
