/*
 * Declares a scene singleton with no members of its own.
 */
using UnityEngine;

namespace Evvezo.ACM
{
    public class ResourceLoaderManager : SingletonAcm<ResourceLoaderManager>
    {
       

    }
}
