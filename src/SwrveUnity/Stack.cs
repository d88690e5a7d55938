/*
 * Region choice between US and EU, with US as the zero default.
 */
using System.Collections;
using System.Collections.Generic;
using System.Security.Cryptography;
using UnityEngine;
using UnityEngine.SceneManagement;

namespace SwrveUnity
{
    public enum Stack
    {
        US,
        EU
    }
}
