/*
 * Generic registry: Register adds an instance, Unregister removes it, and the registry enumerates
 * them.
 */
using Cyrotor.Unity.Framework;
using System.Collections;
using System.Collections.Generic;

public interface IRepositoryService<T> : IEnumerable, IEnumerable<T>
{
    void Register(T instance);

    void Unregister(T instance);
}
