// Stand-in for Photon PUN, offline: every view is this client's own, an RPC to All runs the [PunRPC]
// method of that name on the view's object at once, and one to Others reaches nobody.
using System;
using System.Reflection;
using UnityEngine;

namespace Photon.Pun
{
    public enum RpcTarget { All, Others }

    [AttributeUsage(AttributeTargets.Method)]
    public class PunRPC : Attribute { }

    public class PhotonView : MonoBehaviour
    {
        public bool IsMine => true;
        public int ControllerActorNr => 1;

        public void RPC(string methodName, RpcTarget target, params object[] parameters)
        {
            if (target != RpcTarget.All) return;
            foreach (MonoBehaviour behaviour in GetComponents<MonoBehaviour>())
            {
                MethodInfo method = behaviour.GetType().GetMethod(methodName, BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic);
                if (method != null && method.IsDefined(typeof(PunRPC))) method.Invoke(behaviour, parameters);
            }
        }
    }
}
