using UnityEngine;
using System;
using Assets.intern.scripts.backend;
using Newtonsoft.Json;

partial class HTML5Adapter : GenericAdapter
{
    public HTML5Adapter(Assets.intern.scripts.backend.Backend backend, Action ready)
        : base(backend, ready)
    {
        // Script support is loaded once per adapter, before any backend traffic can use it.
        loadFrameworks();
    }

    static bool frameworksLoaded = false;

    /// <summary>
    /// Runs only when the garbage collector finalizes the adapter, so socket closing timing is not
    /// deterministic.
    /// </summary>
    ~HTML5Adapter()
    {
        Application.ExternalEval("socket.close();");
    }
}
