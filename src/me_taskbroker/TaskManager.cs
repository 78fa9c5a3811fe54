using System;
using System.Collections;
using System.IO;
using System.Text;

namespace me_taskbroker
{
    public delegate void ProcessedRecord(object sender, EventArgs e);

    public class TaskManager
    {
        public const int RECORDS_TO_BUFFER = 500;

        public event ProcessedRecord StartedRecord;
        public event ProcessedRecord CompletedRecord;

        public Encoding FileEncoding { get; set; }
        public bool EnforceNormalization { get; set; }
        public NormalizationForm UseNormalization { get; set; }
        public bool MARC21Rules { get; set; }
        public bool g880SpecialRules { get; set; }
        public StreamWriter LogFileHandle { get; set; }
        public bool OverrideBroker { get; set; }
        public string LinkedDataRulesFilePath { get; set; }
        public string AbbrevFieldFile { get; set; }
        public string AbbrevFile { get; set; }
        public string SmartCharactersFile { get; set; }
        public bool ProcessByFile { get; set; }
        public string CurrentTaskProcess { get; set; } = "";

        public bool RunTaskBroker(string sSource, ArrayList arrTasks, ref string sMergeFile, ref string sErrorMessage, ref int iErrorCode)
        {
            throw new NotImplementedException();
        }
    }
}
