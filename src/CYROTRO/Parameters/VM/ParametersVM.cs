/*
 * Turns a list of equipment items into rows of system name, maker and model, keeping only items
 * whose system name is set. The constructor and the update method both call the static builder and
 * assign the result through the property setter, which raises PropertyChanged. Each update swaps
 * in a whole new collection rather than editing the old one.
 */
using CYROTRO.Additional;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.Runtime.CompilerServices;

namespace CYROTRO.Parameters.VM
{   
    // View model listing the parameters of the equipment items
    internal class ParametersVM : INotifyPropertyChanged
    {
        //  Event and its method to handle updating of the property
        //  Here OnPropertyChanged is customized method
        public event PropertyChangedEventHandler PropertyChanged;

        public void OnPropertyChanged([CallerMemberName] string prop = "")
        {
            // The event fires only when a handler is attached; CallerMemberName fills prop with
            // the calling member's name, so the setter sends "ParametersItems".
            if (PropertyChanged != null) PropertyChanged(this, new PropertyChangedEventArgs(prop));
        }

        //  Parameters property that raises PropertyChanged when it is replaced
        public ObservableCollection<GalririoItemParameter> ParametersItems
        {
            set
            {
                parametersItems = value;
                OnPropertyChanged();
            }
            get
            {
                return parametersItems;
            }
        }

        /// <summary>
        /// This empty collection is replaced straight away by the constructor.
        /// </summary>
        private ObservableCollection<GalririoItemParameter> parametersItems = new ObservableCollection<GalririoItemParameter>();

        public ParametersVM(List<GalririoItem> equipmentList)
        {
            ParametersItems = GetParameters(equipmentList);
        }

        //  Update Property that updates bindings when property is changed
        public void ParametersVMUpdate(List<GalririoItem> equipmentList)
        {
            ParametersItems = GetParameters(equipmentList);
        }

        public static ObservableCollection<GalririoItemParameter> GetParameters(List<GalririoItem> equipmentList)
        {
            ObservableCollection<GalririoItemParameter> list = new ObservableCollection<GalririoItemParameter>();

            //  if an Equipment item doesn't have sysname, it means the user's latest entry is Shape/GroupLabel and
            //  ignore, and this section will output the latest equipment information accordingly.
            foreach (GalririoItem eachEqu in equipmentList)
            {
                // Null or empty Sysname is skipped, so three items where one is a shape give two
                // rows; an empty input gives an empty collection.
                if (!String.IsNullOrEmpty(eachEqu.Sysname))
                {
                    GalririoItemParameter parameters = new GalririoItemParameter();                    
                    parameters.Sysname = eachEqu.Sysname;
                    parameters.Manufacturer = eachEqu.Manufacturer;
                    parameters.Model = eachEqu.Model;

                    // Rows keep the order of the input list.
                    list.Add(parameters);
                }
            }

            return list;
        }
    }  
}
