/*
 * A base component holding a settable DataManager reference in a protected field that subclasses
 * can use directly.
 */
using UnityEngine;

namespace SELLEREN.VrmCC
{
    public class DataManagerHolder : MonoBehaviour
    {
        protected DataManager dataManager;

        public DataManager DataManager
        {
            get => dataManager;
            set => dataManager = value;
        }
    }
}
