/*
 * Both methods point EventDispatcher at the caller's SynchronizationContext first, and only then
 * initialize MeshAPI with the CMesh mesh type.
 */
using Talmero.Core;
using Talmero.IData;
using Talmero.App;

using System.Threading;


public static class MeshBootstrap
{
    public static void InitializeMesh(SynchronizationContext syncContext)
    {
        EventDispatcher.SetSynchronizationContext(syncContext);

        MeshAPI.Initialize(MeshType.CMesh);
    }


    public static void InitializeMeshFallback(SynchronizationContext syncContext)
    {
        EventDispatcher.SetSynchronizationContext(syncContext);

        MeshAPI.Initialize(MeshType.CMesh);
    }
}
