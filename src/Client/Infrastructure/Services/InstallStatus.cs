/*
 * Holds an install step's message and error flag, initially empty and false.
 */
namespace PriraVik.Client.Infrastructure.Services
{
    public class InstallStatus
    {
        public InstallStatus()
        {
            this.Message = "";
            this.Error = false;
        }

        public string Message { get; set; }
        public bool Error { get; set; }
    }
}
