/*
 * Shows the available updates split into BIOS and Software lists and lets the user pick which to
 * install. The constructor reads the list published in
 * Application.Current.Properties["UpdateList"] twice: once to count entries per category and once
 * to build the two bound collections. It then hides any empty list behind its "latest version"
 * text and sizes the scroll area from the counts. Clicking Install marks every selected entry "Y"
 * in the update list, publishes it as "SelectedItems" and moves to the install page, which reads
 * that key.
 */
using System;
using System.Collections.Generic;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Documents;
using System.Windows.Navigation;
using LiveUpdate.Resource.Manipulation;
using LiveUpdate.Resource.DataStructures;
using LiveUpdate.Resource.Global;

namespace LiveUpdate
{
    /// <summary>
    /// SubPageUpdateEvent.xaml 的互動邏輯
    /// </summary>
    public partial class SubPageUpdateEvent : Page
    {
        //更新框需要更新的項目清單
        List<UpdateItemInfo> UpdateList = new List<UpdateItemInfo>();

        //BIOS lits
        List<UpdateEventData> BiosDataList = new List<UpdateEventData>();
        //Software List
        List<UpdateEventData> SoftwareDataList = new List<UpdateEventData>();
        /// <summary>
        /// Used to set the "Y" mark on the entries the user selected.
        /// </summary>
        private ManageUpdate pManageUpdate = new ManageUpdate();

        /// <summary>
        /// Per-category counts, used only to size the scroll area.
        /// </summary>
        int BiosCount;
        int SoftwareCount;

        public SubPageUpdateEvent()
        {
            this.InitializeComponent();

            //有几条item
            CalculateTotalNumber();
            //根据属性将项目进行分类（BIOS或software) 并正确放置
            this.PrepareDataList();
            BiosList.Items.Refresh();
            SoftwareList.Items.Refresh();

            //这里处理是为了，如果需要显示latest version ,需要套用
            if (BiosDataList.Count == 0)
            {//当有此提祥的时候才套用,所以先隐藏
                // An empty category shows the latest-version text and collapses its list, whose
                // ItemsSource is then never set.
                BiosLatestVerText.Visibility = System.Windows.Visibility.Visible;
                BiosList.Visibility = System.Windows.Visibility.Collapsed;
            }
            else
            {
                BiosList.ItemsSource = BiosDataList;
                BiosLatestVerText.Visibility = System.Windows.Visibility.Collapsed;
            }

            if (SoftwareDataList.Count == 0)
            {
                SoftwareLatestVerText.Visibility = System.Windows.Visibility.Visible;
                SoftwareList.Visibility = System.Windows.Visibility.Collapsed;
            }
            else
            {
                SoftwareList.ItemsSource = SoftwareDataList;
                SoftwareLatestVerText.Visibility = System.Windows.Visibility.Collapsed;
            }

            //所有項目加起來總的好的高度
            if (BiosCount + SoftwareCount + 4 > 10)
            {
                // Each entry takes 40 units of height plus 4 extra rows, with a minimum of 10
                // rows. For example, 5 BIOS and 3 Software entries give 12 rows and a height of
                // 480, while 2 and 2 give 8 rows and a height of 400.
                ScrollCanvas.Height = (BiosCount + SoftwareCount + 4) * 40;
            }
            else
            {
                ScrollCanvas.Height = 400;
            }
        }

        //計算所有欄位總數目
        private void CalculateTotalNumber()
        {
            BiosCount = 0;
            SoftwareCount = 0;

            // Categories must match "BIOS" or "Software" exactly in case; entries with any other
            // category are neither counted nor listed.
            if (Application.Current.Properties["UpdateList"] != null)
            {
                UpdateList = Application.Current.Properties["UpdateList"] as List<UpdateItemInfo>;

                foreach (UpdateItemInfo uii in UpdateList)
                {
                    if (uii.m_Catalog == "BIOS")
                    {
                        BiosCount++;
                    }
                    else if (uii.m_Catalog == "Software")
                    {
                        SoftwareCount++;
                    }
                }
            }
            else
            {
                Logger.WriteLog("Application.Current.Properties[UpdateList] == null");
            }
        }

        //根据属性将项目进行分类（BIOS或software) 并正确放置
        private void PrepareDataList()
        {
            if (Application.Current.Properties["UpdateList"] != null)
            {
                UpdateList = Application.Current.Properties["UpdateList"] as List<UpdateItemInfo>;
                foreach (UpdateItemInfo uii in UpdateList)
                {

                    if (uii.m_Catalog == "BIOS")
                    {
                        BiosDataList.Add(new UpdateEventData(uii.m_Name, uii.m_Version, uii.m_Size, true));
                    }
                    else if (uii.m_Catalog == "Software")
                    {
                        SoftwareDataList.Add(new UpdateEventData(uii.m_Name, uii.m_Version, uii.m_Size, true));
                    }
                }
            }
            else
            {
                Logger.WriteLog("PrepareDataList: Global UpdateList Error");
            }
        }

        //跳转到SubPageCheckUpdate 窗口
        private void InstallBtnClick(object sender, RoutedEventArgs e)
        {
            // Counts the selections in both lists, so clicking with nothing selected changes
            // nothing.
            int count = 0;

            //检查有无Checkeq items
            foreach (UpdateEventData ued in BiosList.SelectedItems)
            {
                count++;
            }

            //检查有无Checkeq items
            foreach (UpdateEventData ued in SoftwareList.SelectedItems)
            {
                count++;
            }

            if (count != 0)//有checked项目
            {
                foreach (UpdateEventData ued in BiosList.SelectedItems)
                {
                    // Selected rows are matched back to update-list entries by their FileName, and
                    // the install thread later reads these "Y" marks.
                    UpdateList = pManageUpdate.SetUpdateListChecked(UpdateList, ued.FileName, "Y");
                }
                foreach (UpdateEventData ued in SoftwareList.SelectedItems)
                {
                    UpdateList = pManageUpdate.SetUpdateListChecked(UpdateList, ued.FileName, "Y");
                }

                // The install page reads this key when it loads, so it must be set before the
                // navigation below.
                Application.Current.Properties["SelectedItems"] = UpdateList;

                this.NavigationService.Navigate(new Uri("pack://application:,,,/XAML/SubPageCheckUpdate.xaml"));

                e.Handled = true;
            }
            else
            {
                // With no selection the page stays where it is and only a log line is written.
                Logger.WriteLog("You have not select one item !");
            }
        }
    }
}
