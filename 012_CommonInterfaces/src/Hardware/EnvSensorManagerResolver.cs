/*
 * Returns the environment sensor manager: the registered service if there is one, else an instance
 * created by reflection from the EnvSensorManager assembly and registered so later calls reuse it.
 */
using System;
using System.Reflection;
using Common.Interfaces.Configuration;
using Seldavex.MvvmTools.Services;

namespace Common.Interfaces.Hardware
{
    public static class EnvSensorManagerResolver
    {
        public static IEnvSensorManager Resolve()
        {
            IEnvSensorManager res = SeldavexServiceProvider.ResolveOrDefault<IEnvSensorManager>();
            if (res != null)
            {
                return res;
            }
            if (res == null)
            {
                try
                {
                    var assembly = Assembly.Load("EnvSensorManager");
                    var type = assembly?.GetType("Hardware.EnvSensors.EnvSensorManager");
                    if (type != null)
                    {
                        // The found type must accept the registered IConfiguration, possibly null,
                        // as its only constructor argument.
                        res = Activator.CreateInstance(type, SeldavexServiceProvider.ResolveOrDefault<IConfiguration>()) as IEnvSensorManager;
                    }
                    if (res != null)
                    {
                        SeldavexServiceProvider.Register<IEnvSensorManager>(res);
                    }
                }
                catch (Exception)
                {
                }
            }
            // Load or construction failures are swallowed, so callers may get null; nothing is
            // registered then, and the next call tries again.
            return res;
        }
    }
}
