/*
 * Builds a bindable list of rows from GalririoItem equipment, keeping only items with a non-empty
 * Sysname. The constructor and the update method both swap in a whole new collection, so bound
 * views learn of changes through PropertyChanged on ProjectAttributeItems, not through collection
 * events.
 */
using CYROTRO.Additional;
using CYROTRO.Attributes.Classes;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Runtime.CompilerServices;
using System.Windows;
using System.Windows.Controls;

namespace CYROTRO.Attributes.VM
{
    public class ProjectAttributeVM : System.ComponentModel.INotifyPropertyChanged
    {
        #region INotifyPropertyChanged
        public event System.ComponentModel.PropertyChangedEventHandler PropertyChanged;
        /// <summary>
        /// CallerMemberName fills prop with the caller's name, so the ProjectAttributeItems setter
        /// raises the event for itself.
        /// </summary>
        public void OnPropertyChanged([CallerMemberName] string prop = "")
        {
            PropertyChanged?.Invoke(this, new System.ComponentModel.PropertyChangedEventArgs(prop));
        }
        #endregion

        /// <summary>
        /// プロジェクト属性 ListviewItem
        /// </summary>
        public ObservableCollection<ProjectAttributeItem> ProjectAttributeItems
        {
            get { return projectAttributeItems; }
            set
            {
                projectAttributeItems = value;
                OnPropertyChanged();
            }
        }
        private ObservableCollection<ProjectAttributeItem> projectAttributeItems = new ObservableCollection<ProjectAttributeItem>();

        /// <summary>
        /// const
        /// </summary>
        /// <param name="equipmentList"></param>
        public ProjectAttributeVM(List<GalririoItem> equipmentList)
        {
            ProjectAttributeItems = GetProjectAttributes(equipmentList);
        }

        /// <summary>
        /// Rebuilds from scratch like the constructor, so rows for removed equipment vanish and no
        /// earlier row objects are reused.
        /// </summary>
        public void ProjectAttributeVMUpdate(List<GalririoItem> equipmentList)
        {
            ProjectAttributeItems = GetProjectAttributes(equipmentList);
        }

        /// <summary>
        /// Uses no instance state, and rows follow the input order. An empty list gives an empty
        /// collection, and a null list throws at the foreach.
        /// </summary>
        public static ObservableCollection<ProjectAttributeItem> GetProjectAttributes(List<GalririoItem> equipmentList)
        {
            ObservableCollection<ProjectAttributeItem> projectAttributeItems = new ObservableCollection<ProjectAttributeItem>();
            foreach (GalririoItem item in equipmentList)
            {
                // Null or empty names are skipped, so items named "A", "" and null give one row,
                // while duplicate names each get a row.
                if (!string.IsNullOrEmpty(item.Sysname))
                {
                    ProjectAttributeItem projectAttributeItem = new ProjectAttributeItem();
                    projectAttributeItem.Sysname = item.Sysname;
                    projectAttributeItem.Manufacturer = item.Manufacturer;
                    projectAttributeItem.Model = item.Model;

                    projectAttributeItems.Add(projectAttributeItem);
                }
            }
            return projectAttributeItems;
        }

    }
}
