// Stand-in for Aspose.Email (needs a paid licence key, not to be used): the licence class.
// No key is accepted, ever: SetLicense always throws, so the program keeps running unlicensed.
using System;
using System.IO;

namespace Aspose.Email
{
    public class License
    {
        public License()
        {
        }

        public void SetLicense(Stream stream)
        {
            throw new InvalidOperationException("This stand-in for Aspose.Email accepts no licence.");
        }
    }
}
