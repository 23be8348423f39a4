// Stands in for Reign's ReignServices, the component Reign's services run on; the stand-in store
// answers at once and needs nothing from it.
using UnityEngine;

namespace Reign
{
    public class ReignServices : MonoBehaviour
    {
    }
}
