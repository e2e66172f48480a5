/*
 * Contract that supplies a sequence of simulation descriptors and a default class name.
 */
using System.Collections.Generic;
using Cyrotor;
using Cyrotor.Unity.Simulation;

public interface IDescriptorEffectProvider
{
	StaticString DefaultClass
	{
		get;
	}

	IEnumerable<SimulationDescriptor> GetDescriptors();
}
