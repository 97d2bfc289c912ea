/*
 * Holds an access key and advertising id as inspector-editable component fields.
 */
using UnityEngine;

namespace Evvezo.ACM
{
    public class ConfigData : MonoBehaviour
    {
        public string access_key = "";        
        public string device_advertising_id = "";       
    }
}
