/*
 * Tracks a list of files for batch processing and shows each one's percent progress in a list
 * view. processlist maps each full path to its row, finishedlist maps each path to a done flag,
 * and currentlyProcessedFile holds the file last handed out or reported. Callers add files, take
 * the next unfinished file from GetNextFileToProcess, then report progress through SetProgress,
 * which may be called from another thread. The window is shown only while more than one file is
 * listed.
 */
using System;
using System.Windows.Forms;

namespace dmPlayer
{
    public partial class BatchProcessingList : Form
    {
        public BatchProcessingList()
        {
            InitializeComponent();
        }

        private void userControl11_Load(object sender, EventArgs e)
        {

        }


        public void ClearFiles()
        {
            processlist.Clear();
            finishedlist.Clear();
            listView.Items.Clear();
            // With zero files the window hides.
            Visible = batchMode();
        }
        public void AddFile(string file)
        {
            // Duplicate paths are ignored. Keys are full paths but rows show only the file name,
            // so two paths with the same name get two identical-looking rows.
            if (!processlist.ContainsKey(file))
            {
                string name = System.IO.Path.GetFileName(file);
                // The progress column starts blank until the first SetProgress for this file.
                System.Windows.Forms.ListViewItem item = new ListViewItem(new string [] {name," "});
                item.Checked = true;
                listView.Items.Add(item);
                processlist.Add(file, item);
                finishedlist.Add(file,false);
            }
            Visible = batchMode();
        }

        public bool StillFilesToProcess()
        {
            // The current file is skipped, so this reports whether work remains after it. An empty
            // list gives false.
            foreach (string file in processlist.Keys)
                if (file != currentlyProcessedFile && !finishedlist[file])
                    return true;
            return false;
        }
        public string GetNextFileToProcess()
        {
            // An unfinished file stays first in line, so calling again before it is marked
            // finished returns the same file.
            foreach (string file in processlist.Keys)
                if (!finishedlist[file])
                {
                    currentlyProcessedFile = file;
                    return file;
                } 
            return null;
        }

        delegate void SetProgressDelegate(string file, float progress, bool finished);
        public void SetProgress(string file, float progress, bool finished)
        {
            // The dictionaries are updated on the calling thread. Only the row changes are posted
            // to the UI thread, and BeginInvoke returns without waiting for them.
            currentlyProcessedFile = file;
            finishedlist[file] = finished;
            if (this.InvokeRequired)
            {
                BeginInvoke(new SetProgressDelegate(_SetProgress), file, progress, finished);
            }
            else
                _SetProgress(file, progress, finished);
        }


        public void _SetProgress(string file, float progress, bool finished)
        {
            // Throws KeyNotFoundException for a file that was never added.
            if (!processlist[file].Selected)
            {
                processlist[file].Selected = true;
            }
            // Truncates to one decimal place: 45.678 becomes 456 after the int cast, then 45.6,
            // shown as "45.6 %".
            string text = ((int)(progress * 10) / 10f) + " %";
            processlist[file].SubItems[1].Text = text;
            if (finished)
                processlist[file].SubItems[1].ForeColor = System.Drawing.Color.DarkGreen;
            else
                processlist[file].SubItems[1].ForeColor = System.Drawing.Color.Black;
        }
        public void SetProgress(float progress, bool finished)
        {
            // Does nothing until a file has been handed out or reported.
            if (currentlyProcessedFile != null)
                SetProgress(currentlyProcessedFile, progress, finished);
        }
        public bool batchMode()
        {
            return processlist.Count > 1;
        }

        private void listView_SelectedIndexChanged(object sender, EventArgs e)
        {

        }

        // The window is shared, so closing it only hides it.
        private void BatchProcessingList_FormClosing(object sender, FormClosingEventArgs e)
        {
            // Only closes the user starts are cancelled. Closes for any other reason go ahead.
            if (e.CloseReason == CloseReason.UserClosing)
            {
                e.Cancel = true;
                Hide();
            }
        }
    }
}
