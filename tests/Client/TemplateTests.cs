/*
 * Tests the template list of the edit window and the YoteiTemplateList behind it. The window tests
 * show W_EditYotei, type into its fields, and invoke its private handlers by reflection.
 * W_AddTemplate and message boxes are answered by callbacks registered just before the handler
 * that opens them. Templates go to a .ytidt file beside a fresh CSV path, and a second window or
 * list reads them back to prove what was stored. Files whose version tag was changed must be
 * refused on load.
 */
using System;
using System.IO;
using System.Windows.Forms;
using ActivitySchedule;
using ActivitySchedule.Yotei;
using ActivitySchedule.YoteiTemplate;
using Tests.Server;
using Xunit;

namespace Tests.Client
{
    public class TemplateTests
    {
        private static TextBox mText(W_EditYotei edit, string name)
        {
            return ServerTests.mGetField<TextBox>(edit, name);
        }

        /// <summary>
        /// Fills the three fields that a template copies.
        /// </summary>
        private static void mType(W_EditYotei edit, string yotei, string jikoku, string bikou)
        {
            mText(edit, "tbYotei").Text = yotei;
            mText(edit, "tbJikoku").Text = jikoku;
            mText(edit, "tbBikou").Text = bikou;
        }

        // W_AddTemplate で項目を選んでテンプレートを追加する
        private static void mAddTemplate(W_EditYotei edit, bool bikou)
        {
            // The checkbox decides whether the new template takes bikou; with false its bikou
            // shows as [-] in the list.
            ClientTests.mAnswerDialog(form =>
            {
                if (!(form is W_AddTemplate)) return false;
                ServerTests.mGetField<CheckBox>(form, "cbBikou").Checked = bikou;
                ServerTests.mGetField<Button>(form, "btOK").PerformClick();
                return true;
            });
            // _mAddTemplate opens W_AddTemplate modally, so the answer above is registered first.
            ServerTests.mInvoke(edit, "_mAddTemplate");
        }

        [Fact]
        public void Templates_AddApplyMoveDeleteShow_KeptInTheFile()
        {
            string file = Path.Combine(Path.GetDirectoryName(ServerTests.mNewCsvPath()), "templates.ytidt");
            using (var edit = new W_EditYotei())
            {
                Assert.Equal(0, edit.mPrepare(file));
                edit.mSetParam(new YoteiData());
                edit.Show();
                var list = ServerTests.mGetField<ListBox>(edit, "lbxTemplate");
                var showHide = ServerTests.mGetField<Button>(edit, "btShowHideTemplate");
                // The button starts with the show label, so the list is hidden until a template is
                // added.
                Assert.Equal("テンプレートリストを表示(&T)", showHide.Text);

                mType(edit, "会議", "10:00", "本社");
                mAddTemplate(edit, false);
                mType(edit, "外出", "13:00", "直帰");
                mAddTemplate(edit, true);
                // Adding templates has switched the button to the hide label, so the list is now
                // shown.
                Assert.Equal("テンプレートリストを隠す(&T)", showHide.Text);
                Assert.Equal(2, list.Items.Count);
                // The first template was added without bikou, so its bikou appears as -.
                Assert.Equal("予定[会議] -- 時刻[10:00] -- 備考[-]", list.Items[0].ToString());

                mType(edit, "", "", "typed");
                list.SelectedIndex = 0;
                ServerTests.mInvoke(edit, "_mSelectTemplate");
                // Applying template 0 replaces yotei and jikoku but keeps the typed bikou, because
                // that template has no bikou.
                Assert.Equal(new[] { "会議", "10:00", "typed" }, new[] { mText(edit, "tbYotei").Text, mText(edit, "tbJikoku").Text, mText(edit, "tbBikou").Text });

                // Moving the selected first item down swaps the two, and the selection follows it
                // to index 1; _mUpTemplate then moves it back.
                ServerTests.mInvoke(edit, "_mDownTemplate");
                Assert.StartsWith("予定[外出]", list.Items[0].ToString());
                Assert.Equal(1, list.SelectedIndex);
                ServerTests.mInvoke(edit, "_mUpTemplate");
                Assert.StartsWith("予定[会議]", list.Items[0].ToString());

                // Deleting asks for confirmation in a message box, which is answered OK here; the
                // box is found by its form type name.
                ClientTests.mAnswerDialog(form =>
                {
                    if (form.GetType().Name != "MessageBoxForm") return false;
                    form.DialogResult = DialogResult.OK;
                    return true;
                });
                list.SelectedIndex = 1;
                ServerTests.mInvoke(edit, "_mDeleteTemplate");
                Assert.Equal(1, list.Items.Count);

                ServerTests.mInvoke(edit, "_mShowHideTemplate");
                Assert.Equal("テンプレートリストを表示(&T)", showHide.Text);
                // The closing handler, called directly with null arguments, writes the list to the
                // file that the second window reads.
                ServerTests.mInvoke(edit, "W_EditYotei_FormClosing", null, null);
            }

            using (var again = new W_EditYotei())
            {
                Assert.Equal(0, again.mPrepare(file));
                var list = ServerTests.mGetField<ListBox>(again, "lbxTemplate");
                // Only the first template is left after the delete, so a fresh window loads
                // exactly one item.
                Assert.Equal(1, list.Items.Count);
                Assert.Equal("予定[会議] -- 時刻[10:00] -- 備考[-]", list.Items[0].ToString());
            }
        }

        [Fact]
        public void TemplateFileOfAnotherVersion_IsNotOverwrittenOnClose()
        {
            string file = Path.Combine(Path.GetDirectoryName(ServerTests.mNewCsvPath()), "templates.ytidt");
            var templates = new YoteiTemplateList();
            // A valid file with one empty template is written, and then its version tag is swapped
            // so the load below sees another version.
            templates.mAddTemplate(new YoteiTemplate());
            templates.mSaveToFile(file);
            File.WriteAllText(file, File.ReadAllText(file).Replace("\"yottemp01\"", "\"yottemp99\""));
            string stored = File.ReadAllText(file);
            using (var edit = new W_EditYotei())
            {
                // One message is expected during mPrepare and another while closing, and each is
                // answered before the call that shows it.
                SettingsTests.mAnswerMessageBox();
                // mPrepare returns 2 for a template file of another version.
                Assert.Equal(2, edit.mPrepare(file));
                SettingsTests.mAnswerMessageBox();
                ServerTests.mInvoke(edit, "W_EditYotei_FormClosing", null, null);
            }
            // The text is unchanged, so closing did not write the list over a file it could not
            // read.
            Assert.Equal(stored, File.ReadAllText(file));
        }

        [Fact]
        public void TemplateList_ExportImport_OtherVersion_AndLimit()
        {
            string folder = Path.GetDirectoryName(ServerTests.mNewCsvPath());
            var list = new YoteiTemplateList();
            // The list is filled to exactly mGetMaxTemplateNum templates, and each add returns 0;
            // the next add returns 1, so the count stays at 100.
            for (int i = 0; i < list.mGetMaxTemplateNum(); i++)
            {
                var template = new YoteiTemplate();
                template.mSetYotei(false, "予定" + i);
                Assert.Equal(0, list.mAddTemplate(template));
            }
            Assert.Equal(1, list.mAddTemplate(new YoteiTemplate()));
            Assert.Equal(100, list.mGetTemplateNum());

            string export = Path.Combine(folder, "export.ytidt");
            Assert.Equal(0, list.mSaveToFile(export));
            var imported = new YoteiTemplateList();
            // Saving and loading the full list keeps all 100 in order, so index 99 still holds
            // 予定99.
            Assert.Equal(0, imported.mLoadFromFile(export));
            Assert.Equal(100, imported.mGetTemplateNum());
            bool inherit = true;
            string yotei = null;
            imported.mGetTemplate(99).mGetYotei(ref inherit, ref yotei);
            Assert.Equal("予定99", yotei);

            string other = Path.Combine(folder, "other.ytidt");
            // With the version tag changed, mLoadFromFile returns 2 instead of loading.
            File.WriteAllText(other, File.ReadAllText(export).Replace("\"yottemp01\"", "\"yottemp99\""));
            Assert.Equal(2, new YoteiTemplateList().mLoadFromFile(other));
        }
    }
}
