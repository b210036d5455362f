using System;
using System.Web.Services.Protocols;
using Microsoft.Win32;
using CydeRex.Biz.Admin;
using CydeRex.Biz.Item;
using CydeRex.Biz.List;
using CydeRex.Biz.Order;
using CydeRex.Lib;

namespace CydeRex.Biz
{
    /// <summary>
    /// The store's web services, one proxy each, created on first use and kept for the life of
    /// the program (so a Timeout set on one holds for the next call). They run on the Server of
    /// the shared config file; the signed-on user comes from the handheld's system options.
    /// </summary>
    public static class WebRefHelper
    {
        private static AdminService _adminSvc;
        private static ItemService _itemService;
        private static ListService _listService;
        private static OrderService _orderService;

        /// <summary>The user signed on to the handheld, from ReadSystemOptionsFromRegistry.</summary>
        public static string CurrentUserId { get; private set; }

        public static AdminService AdminSvc
        {
            get { return Proxy(ref _adminSvc, "Admin"); }
        }

        public static ItemService ItemService
        {
            get { return Proxy(ref _itemService, "Item"); }
        }

        public static ListService ListService
        {
            get { return Proxy(ref _listService, "List"); }
        }

        public static OrderService OrderService
        {
            get { return Proxy(ref _orderService, "Order"); }
        }

        /// <summary>The cached proxy of the service, created on first use.</summary>
        private static T Proxy<T>(ref T proxy, string service) where T : SoapHttpClientProtocol, new()
        {
            if (proxy == null)
            {
                proxy = new T();
                proxy.Url = ServiceUrl(service);
            }
            return proxy;
        }

        private static string ServiceUrl(string service)
        {
            string server = new SimpleConfig(Utils.SharedConfigFile).GetString("Server");
            return string.Format("http://{0}/{1}.asmx", server, service);
        }

        /// <summary>
        /// Reads the handheld's system options, which its sign-on writes to the registry key
        /// HKEY_LOCAL_MACHINE\Software\CydeRex\Handheld: UserId, the signed-on user.
        /// </summary>
        public static void ReadSystemOptionsFromRegistry()
        {
            using (RegistryKey key = Registry.LocalMachine.OpenSubKey(@"Software\CydeRex\Handheld"))
            {
                CurrentUserId = key == null ? null : key.GetValue("UserId") as string;
            }
        }

        /// <summary>False when no user is signed on, else whether the server knows the user.</summary>
        public static bool VerifyCurrentLogonUser()
        {
            if (string.IsNullOrEmpty(CurrentUserId))
                return false;
            return AdminSvc.VerifyLogonUser(CurrentUserId);
        }
    }
}
