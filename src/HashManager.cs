/*
 * Fingerprints every file under Public/Configuration and Public/Simulation. Each file's MD5 digest
 * is appended to a shared stream, and the current hash is the MD5 of all the digests so far. When
 * the runtime changes to Next, it rehashes from scratch and sets IsHashDifferent if the result
 * differs from DungeonsApplication.Hash. All of this state is static, so every caller shares one
 * stream and one current hash.
 */
using System;
using System.Collections;
using System.IO;
using System.Security.Cryptography;

using Cyrotor;
using Cyrotor.Unity.Gui;
using Cyrotor.Unity.Runtime;

using UnityEngine;

public class HashManager : Cyrotor.Unity.Framework.Manager, IHashService
{
    /// <summary>
    /// Written only by the Next runtime change, so it stays false until that has happened.
    /// </summary>
    public static bool IsHashDifferent;

    private static MD5 cryptography;

    private static MD5 Cryptography
    {
        get
        {
            if (cryptography == null)
            {
                cryptography = MD5.Create();
            }

            return cryptography;
        }
    }

    private static string hashRootDirectory = @"Public";

    private static string[] hashDirectories = new string[2] 
    { 
        hashRootDirectory + @"/Configuration",
        hashRootDirectory + @"/Simulation"
    };

    private static string currentHash;

    [Cyrotor.Unity.Framework.Service]
    private IRuntimeService runtimeService;

    /// <summary>
    /// Holds the 16-byte MD5 digests of the files hashed since the last ResetHash, in hashing
    /// order.
    /// </summary>
    private static MemoryStream binary = new MemoryStream();

    string IHashService.HashGame(bool resetHash)
    {
        return HashGame(resetHash);
    }

    string IHashService.GetCurrentHash()
    {
        return GetCurrentHash();
    }

    #region Unity&Cyrotor messages

    public override IEnumerator BindServices()
    {
        yield return base.BindServices();

        // Subscribing after the bind relies on the callback having assigned runtimeService.
        yield return this.BindService<IRuntimeService>(delegate(IRuntimeService service)
        {
            runtimeService = service;
        });

        runtimeService.RuntimeChange += RuntimeService_RuntimeChange;
    }

    private void RuntimeService_RuntimeChange(object sender, RuntimeChangeEventArgs e)
    {
        switch (e.Action)
        {
            case RuntimeChangeAction.Next:
                {
                    HashGame(resetHash: true);
                    Diagnostics.Log("Hash is: " + currentHash);
                    IsHashDifferent = currentHash != DungeonsApplication.Hash;
                    if (IsHashDifferent)
                    {
                        Diagnostics.LogWarning("Hash (" + currentHash + ") is different from expected hash (" + DungeonsApplication.Hash + ")");
                    }
                    break;
                }
        }
    }

    #endregion

    #region hash

    /// <summary>
    /// With resetHash false, digests are added to the existing stream, so the result also covers
    /// files hashed earlier. Relative folders resolve against the working directory. File order
    /// comes from Directory.GetFiles, and any change in that order changes the result.
    /// </summary>
    public static string HashGame(bool resetHash = true)
    {
        if (resetHash)
        {
            ResetHash();
        }
        foreach (string folder in hashDirectories)
        {
            string[] files = Directory.GetFiles(folder, "*", SearchOption.AllDirectories);
            foreach (string fileName in files)
            {
                HashFile(fileName);
            }
        }
        return currentHash;
    }

    private static string HashFile(string fileName)
    {
        if (!System.IO.File.Exists(fileName))
            return string.Empty;
        string partialHash = string.Empty;
        using (Stream inputStream = System.IO.File.OpenRead(fileName))
        {
            // The whole file is read into one buffer, and its digest is used only if Read returned
            // every byte.
            byte[] contentsInByte = new byte[inputStream.Length];
            if (inputStream.Length == inputStream.Read(contentsInByte, 0, (int)inputStream.Length))
            {
                byte[] hashInByte = Cryptography.ComputeHash(contentsInByte);
                // The hex form writes each byte as two uppercase digits after 0x; for example,
                // bytes 0A FF give 0x0AFF.
                partialHash = "0x";
                for (int i = 0; i < hashInByte.Length; i++)
                {
                    partialHash += hashInByte[i].ToString("X2");
                }
                binary.Write(hashInByte, 0, hashInByte.Length);

                // The running hash is recomputed over every stored digest after each file, so its
                // cost grows with the number of files.
                contentsInByte = binary.ToArray();
                hashInByte = Cryptography.ComputeHash(contentsInByte, 0, contentsInByte.Length);
                currentHash = "0x";
                for (int i = 0; i < hashInByte.Length; i++)
                {
                    currentHash += hashInByte[i].ToString("X2");
                }
            }
        }
        // Returns an empty string when the file is missing or a short read skips it.
        return partialHash;
    }

    public static void ResetHash()
    {
        currentHash = string.Empty;
        binary.SetLength(0);
    }

    public static string GetCurrentHash()
    {
        return currentHash;
    }
    #endregion
}
