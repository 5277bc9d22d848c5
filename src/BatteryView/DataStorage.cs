/*
 * Writes DataTables to Excel workbooks through Office COM interop and appends log text to files,
 * running each job asynchronously through delegate BeginInvoke. Each public Save method only
 * starts its private worker through a delegate field bound in the constructor. The caller learns
 * of completion through the AsyncCallback, and for the single-table save also through the returned
 * IAsyncResult. Text saves run one at a time: each waits for the one before it, and the latest
 * handle is kept so WaitSaveTextDataComplete can end it. Errors in the Excel workers are shown in
 * message boxes instead of being thrown to the caller.
 */
using System;
using System.Linq;
using System.Data;
using System.Text;
using System.Windows.Forms;
using System.IO;
using System.Reflection;
using System.Runtime.InteropServices;

namespace BatteryView
{
    public class DataStorage
    {
        //委托 
        public delegate void delegate_SavetoExcel(DataTable[] arrDataTable, string strExcelFilePath);
        public delegate void delegate_SaveDataTabletoExcel(string sheetname, DataTable dataTable, string strExcelFilePath);
        public delegate void delegate_SaveText(string text, string strTxtFilePath);

        //委托实例
        private delegate_SavetoExcel SaveScanDatatoExcelHandle;
        /// <summary>
        /// Outside the constructor, the private workers are called only through these fields,
        /// because BeginInvoke on a delegate is what moves the work off the calling thread.
        /// </summary>
        private delegate_SaveDataTabletoExcel SaveDataTabletoExcelHandle;
        private delegate_SaveText SaveTextFileHandle;

        //文本保存异步IAsyncResult
        private IAsyncResult _iar_text_save = null;

        /// <summary>
        /// 数据保存构造函数
        /// </summary>
        public DataStorage()
        {
            // The delegates must be bound here before any public Save method runs, since those
            // methods call BeginInvoke on these fields directly.
            this.SaveDataTabletoExcelHandle = new delegate_SaveDataTabletoExcel(SaveDataTableToExcel);
            this.SaveScanDatatoExcelHandle = new delegate_SavetoExcel(SaveScanDataToExcel);
            this.SaveTextFileHandle = new delegate_SaveText(SaveLogDataToTxt);
        }

        /// <summary>
        /// 扫描结果表格保存
        /// </summary>
        /// <param name="arrDataTable"></param>
        /// <param name="strExcelFilePath"></param>
        private void SaveScanDataToExcel(DataTable[] arrDataTable, string strExcelFilePath)
        {
            // Creating the Application starts a separate, invisible Excel instance over COM. The
            // finally block below quits it.
            Microsoft.Office.Interop.Excel.Application objXLApp = new Microsoft.Office.Interop.Excel.Application();
            if (objXLApp == null)
            {
                MessageBox.Show("EXCEL 没有安装！");
                return;
            }

            //添加工作簿
            Microsoft.Office.Interop.Excel.Workbook xlWkBook = objXLApp.Workbooks.Add(true);
            // With alerts off, prompts such as the overwrite confirmation on SaveAs are answered
            // with Excel's default instead of waiting for a user who cannot see the hidden
            // instance.
            objXLApp.DisplayAlerts = false;

            try
            {
                // Missing.Value is passed for each optional COM argument so that Excel applies its
                // own default for it.
                object Nothing = Missing.Value;

                for (int i = 0; i < arrDataTable.Count(); ++i)
                {
                    // With Before and After omitted, Excel inserts the new sheet before the active
                    // one and makes it active, so later tables get sheets placed ahead of earlier
                    // ones.
                    Microsoft.Office.Interop.Excel.Worksheet xlWsheet = (Microsoft.Office.Interop.Excel.Worksheet)xlWkBook.Worksheets.Add(Nothing, Nothing, Nothing, Nothing);
                    // Colons are not allowed in sheet names, so the time uses underscores, and hh
                    // is the 12-hour clock. For unit 1 the name is 27 characters, under Excel's
                    // 31-character limit.
                    string strSheetname = "电池组单元" + (i + 1).ToString() + "扫描数据" + System.DateTime.Now.ToString(@"yy-MM-dd hh_mm_ss");
                    xlWsheet.Name = strSheetname;

                    //添加列头
                    object[,] TempObj;
                    // Row 0 holds the column names and row j+1 holds data row j. For 3 rows and 4
                    // columns the array is 4 by 4.
                    TempObj = new object[arrDataTable[i].Rows.Count + 1, arrDataTable[i].Columns.Count];

                    for (int j = 0; j < arrDataTable[i].Columns.Count; j++)
                    {
                        TempObj[0, j] = arrDataTable[i].Columns[j].ColumnName;
                    }

                    // When the table has no rows, nothing is written to the sheet, not even the
                    // header row.
                    if (arrDataTable[i].Rows.Count > 0)
                    {

                        //添加数据
                        for (int j = 0; j < arrDataTable[i].Rows.Count; j++)
                        {
                            for (int k = 0; k < arrDataTable[i].Columns.Count; k++)
                            {
                                TempObj[j + 1, k] = arrDataTable[i].Rows[j][k];
                            }
                        }
                        // The whole array goes to Excel in one Value2 assignment instead of one
                        // COM call per cell. For 3 rows and 4 columns the range is A1 to D4.
                        xlWsheet.get_Range("A1", xlWsheet.Cells[arrDataTable[i].Rows.Count + 1, arrDataTable[i].Columns.Count]).Value2 = TempObj;
                        // AutoFit widens every column that the written range touches to fit its
                        // content.
                        xlWsheet.get_Range("A1", xlWsheet.Cells[arrDataTable[i].Rows.Count + 1, arrDataTable[i].Columns.Count]).EntireColumn.AutoFit();
                    }
                }

                // The workbook is written to the given path, then saved and closed. An existing
                // file there is replaced without a prompt because alerts are off.
                xlWkBook.SaveAs(strExcelFilePath, Nothing, Nothing, Nothing, Nothing, Nothing, Microsoft.Office.Interop.Excel.XlSaveAsAccessMode.xlNoChange, Nothing, Nothing, Nothing, Nothing, Nothing);
                xlWkBook.Save();
                xlWkBook.Close(true, strExcelFilePath, Nothing);
            }
            catch (Exception ex)
            {
                // Any failure is shown in a message box from this background thread.
                MessageBox.Show(ex.Message);
            }
            finally
            {
                // Excel is told to quit on every path, the COM references are released, and a
                // collection with its finalizers awaited frees the worksheet and range references
                // too, so that the Excel process can exit.
                objXLApp.Quit();
                Marshal.ReleaseComObject(xlWkBook);
                Marshal.ReleaseComObject(objXLApp);
                GC.Collect();
                GC.WaitForPendingFinalizers();
            }
        }

        /// <summary>
        /// 数据表格保存
        /// </summary>
        /// <param name="sheetname"></param>
        /// <param name="dataTable"></param>
        /// <param name="strExcelFilePath"></param>
        private void SaveDataTableToExcel(string sheetname, DataTable dataTable, string strExcelFilePath)
        {
            Microsoft.Office.Interop.Excel.Application objXLApp = new Microsoft.Office.Interop.Excel.Application();
            if (objXLApp == null)
            {
                MessageBox.Show("EXCEL 没有安装！");
                return;
            }

            //添加工作簿
            Microsoft.Office.Interop.Excel.Workbook xlWkBook = objXLApp.Workbooks.Add(true);
            objXLApp.DisplayAlerts = false;

            try
            {
                object Nothing = Missing.Value;

                // The sheet name is used exactly as given. A name that Excel rejects makes this
                // assignment throw, and the catch below shows the message.
                Microsoft.Office.Interop.Excel.Worksheet xlWsheet = (Microsoft.Office.Interop.Excel.Worksheet)xlWkBook.Worksheets.Add(Nothing, Nothing, Nothing, Nothing);
                xlWsheet.Name = sheetname;

                //添加列头
                object[,] TempObj;
                TempObj = new object[dataTable.Rows.Count + 1, dataTable.Columns.Count];

                for (int j = 0; j < dataTable.Columns.Count; j++)
                {
                    TempObj[0, j] = dataTable.Columns[j].ColumnName;
                }

                if (dataTable.Rows.Count > 0)
                {

                    //添加数据
                    for (int j = 0; j < dataTable.Rows.Count; j++)
                    {
                        for (int k = 0; k < dataTable.Columns.Count; k++)
                        {
                            TempObj[j + 1, k] = dataTable.Rows[j][k];
                        }
                    }
                    // As in the multi-table save, the header and data are written together only
                    // when there is at least one row.
                    xlWsheet.get_Range("A1", xlWsheet.Cells[dataTable.Rows.Count + 1, dataTable.Columns.Count]).Value2 = TempObj;
                    xlWsheet.get_Range("A1", xlWsheet.Cells[dataTable.Rows.Count + 1, dataTable.Columns.Count]).EntireColumn.AutoFit();
                }

                xlWkBook.SaveAs(strExcelFilePath, Nothing, Nothing, Nothing, Nothing, Nothing, Microsoft.Office.Interop.Excel.XlSaveAsAccessMode.xlNoChange, Nothing, Nothing, Nothing, Nothing, Nothing);
                xlWkBook.Save();
                xlWkBook.Close(true, strExcelFilePath, Nothing);
            }
            catch (Exception ex)
            {
                MessageBox.Show(ex.Message);
            }
            finally
            {
                objXLApp.Quit();
                Marshal.ReleaseComObject(xlWkBook);
                Marshal.ReleaseComObject(objXLApp);
                GC.Collect();
                GC.WaitForPendingFinalizers();
            }
        }

        /// <summary>
        /// 日志文本保存
        /// </summary>
        /// <param name="text"></param>
        /// <param name="strTxtFilePath"></param>
        private void SaveLogDataToTxt(string text, string strTxtFilePath)
        {
            FileStream fs;
            StreamWriter sw;

            // A missing file is created with CreateNew. An existing file is appended to, but only
            // if it is not marked read-only.
            if (File.Exists(strTxtFilePath) == false)//如果文件不存在，则创建 
            {
                fs = new FileStream(strTxtFilePath, FileMode.CreateNew, FileAccess.Write);//创建写入文件 
            }
            else
            {
                FileInfo fileInfo = new FileInfo(strTxtFilePath);
                if (!fileInfo.IsReadOnly)
                {
                    fs = new FileStream(strTxtFilePath, FileMode.Append, FileAccess.Write);//创建写入文件 
                }
                else
                {
                    // For a read-only file, nothing is written and the worker returns normally, so
                    // the completion callback still runs.
                    fs = null;
                    MessageBox.Show("写入文件时错误", "错误", MessageBoxButtons.OK, MessageBoxIcon.Error);
                    return;
                }
            }

            // The text is written as UTF-16 and followed by a line break, so each call adds one
            // line.
            sw = new StreamWriter(fs, Encoding.Unicode);
            sw.WriteLine(text);
            sw.Close();
            fs.Close();
        }

        /// <summary>
        /// 路径文件保存
        /// </summary>
        /// <param name="arrDataTable"></param>
        /// <param name="strExcelFilePath"></param>
        /// <param name="SaveFinishHandler"></param>
        public void SaveExcelData(DataTable[] arrDataTable, string strExcelFilePath, AsyncCallback SaveFinishHandler)
        {
            // No handle is returned, so completion is seen only through the callback. The state
            // object is null, so the callback's AsyncState is null.
            SaveScanDatatoExcelHandle.BeginInvoke(arrDataTable, strExcelFilePath, SaveFinishHandler, null);
        }

        public IAsyncResult SaveDataTabletoExcel(string sheetname, DataTable dataTable, string strExcelFilePath, AsyncCallback SaveFinishHandler)
        {
            // The returned IAsyncResult lets the caller wait on the save or end it.
            return SaveDataTabletoExcelHandle.BeginInvoke(sheetname, dataTable, strExcelFilePath, SaveFinishHandler, null);
        }

        public void SaveTextData(string text, string strTxtFilePath, AsyncCallback SaveFinishHandler)
        {
            // A save starts only once the one before it has finished, so two saves never open the
            // file at once and the lines keep their order. Only the latest save is tracked.
            if (_iar_text_save != null) _iar_text_save.AsyncWaitHandle.WaitOne();
            // The handle is kept both for the next call's wait and for WaitSaveTextDataComplete.
            _iar_text_save = SaveTextFileHandle.BeginInvoke(text, strTxtFilePath, SaveFinishHandler, null);
        }

        public void WaitSaveTextDataComplete()
        {
            // EndInvoke blocks until the latest text save ends and rethrows any exception it
            // raised, such as an IOException. It needs SaveTextData to have been called first, and
            // each handle should be ended only once.
            SaveTextFileHandle.EndInvoke(_iar_text_save);
        }
    }
}
