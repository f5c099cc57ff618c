using System.Security.AccessControl;
using System.Security.Principal;

namespace CyleVo.Log
{
    public enum Orientacion
    {
        Izquierda,
        Derecha
    }
}
