using torneTec.PlatformManagement.Coordinator;


namespace torneTec.Common.ManagedAbstractionLayer.PlatformManagement
{

    /// <summary>
    /// Forwards every member to the coordinator of the same name in
    /// torneTec.PlatformManagement.Coordinator. The field type is written fully qualified because
    /// inside this class the short name resolves to the class itself.
    /// </summary>
    public class PlatformManagementCoordinator
    {
        private torneTec.PlatformManagement.Coordinator.PlatformManagementCoordinator _pmCoordinator;

        // constructor:
        public PlatformManagementCoordinator()
        {
            _pmCoordinator = new torneTec.PlatformManagement.Coordinator.PlatformManagementCoordinator();
        }

        /// <summary>
        /// Hands out the inner coordinator itself, so callers can reach it without going through
        /// this class.
        /// </summary>
        public torneTec.PlatformManagement.Coordinator.PlatformManagementCoordinator GetPMCoordinator
        {
            get
            {
                if(_pmCoordinator != null)
                {
                    return _pmCoordinator;
                }
                else
                { 
                    return null;
                }
        }
    }

    /// <summary>
    /// Writes the given Product Context into the registry
    /// </summary>
    /// <param name="ProductContext"></param>
    /// <returns></returns>
    public bool SetProductContext(string ProductContext)
    {
        // Only this method returns false when there is no inner coordinator. Name, StartUp and
        // ShutDown call through without that check.
        if(_pmCoordinator != null)
        {
            return _pmCoordinator.SetProductContext(ProductContext);
        }else return false;
        }

        /// <summary>
        /// Property that’s returns the name of current Product Context
        /// </summary>
        public string Name
        {
            get
            {
                return _pmCoordinator.Name;
            }
        }

    /// <summary>
    /// Function to start the PMC.
    /// </summary>
    public void StartUp()
    {
        _pmCoordinator.StartUp();
    }

    /// <summary>
    /// Function to shut-down the PMC.
    /// </summary>
    public void ShutDown()
    {
        _pmCoordinator.ShutDown();
    }
}
}

namespace torneTec.Common.ManagedAbstractionLayer.PlatformManagement
{


    /// <summary>
    /// A second forwarding layer over the PlatformManagementCoordinator in this namespace. Each
    /// member delegates to it one to one, with the same null behaviour.
    /// </summary>
    public class PlatformManagementCoordinatorWrapper
    {
        private PlatformManagementCoordinator _pmCoordinator = null;

        // constructor:
        public PlatformManagementCoordinatorWrapper()
        {
            _pmCoordinator = new PlatformManagementCoordinator();
        }

        public PlatformManagementCoordinator GetPMCoordinator
        {
            get
            {
                if (_pmCoordinator != null)
                {
                    return _pmCoordinator;
                }
                else
                {
                    return null;
                }
            }

        }

        /// <summary>
        /// Writes the given Product Context into the registry
        /// </summary>
        /// <param name="ProductContext"></param>
        /// <returns></returns>
        public bool SetProductContext(string ProductContext)
        {
            if (_pmCoordinator != null)
            {
                return _pmCoordinator.SetProductContext(ProductContext);
            }
            else return false;
        }


        /// <summary>
        /// Property that’s returns the name of current Product Context
        /// </summary>
        public string Name
        {
            get
            {
                return _pmCoordinator.Name;
            }
        }

        /// <summary>
        /// Function to start the PMC.
        /// </summary>
        public void StartUp()
        {
            _pmCoordinator.StartUp();
        }

        /// <summary>
        /// Function to shut-down the PMC.
        /// </summary>
        public void ShutDown()
        {
            _pmCoordinator.ShutDown();
        }
    }
}
