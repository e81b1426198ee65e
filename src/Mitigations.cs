/*
 * Checks a fixed list of native libraries in the application's base directory and loads each one
 * into the process only after three things hold: the file exists, its Authenticode signature
 * passes WinVerifyTrust, and its signing certificate's thumbprint equals an expected value.
 * PreloadModules clears a shared static flag and then runs ModuleVerificationStrategy on each
 * entry in list order. The first failure sets the flag and throws SecurityException, so the
 * entries after it are neither checked nor loaded. Verify combines a WinVerifyTrust call over a
 * marshalled file-info structure with a comparison of the signer certificate's thumbprint.
 * Outcomes are reported through FileLogger.
 */
using System;
using System.IO;
using System.Runtime.InteropServices;
using System.Security;
using System.Security.Cryptography;
using System.Security.Cryptography.X509Certificates;
using CSUACSelfElevation;
using static CSUACSelfElevation.NativeMethods;
using static DrabeRia.Libs.AuthenticodeAPI;

namespace DrabeRia.Libs {
    public static class Mitigations {
        /// <summary>
        /// Set to true just before each SecurityException in ModuleVerificationStrategy and cleared
        /// only by PreloadModules, so a direct call to ModuleVerificationStrategy leaves an earlier
        /// true value in place.
        /// </summary>
        private static bool hasTriggeredExitDueToUnsafeModules = false;

        public static bool HasTriggeredExitDueToUnsafeModules => hasTriggeredExitDueToUnsafeModules;

        public static void PreloadModules() {
            // Cleared first so the flag describes only this run; the loop below does not catch, so
            // a throw leaves the flag true and skips the remaining entries.
            hasTriggeredExitDueToUnsafeModules = false;

            // Each pair is a file name relative to the base directory and the 40-hex-character
            // certificate thumbprint its signer must have; several entries share one thumbprint.
            var modulesToRequire = new[] {
                ("mbcheck.dll", "C3B4897BD2D586C7527A0501BFF8C24DB710838C"),
                ("mbchkrpt.dll", "C3B4897BD2D586C7527A0501BFF8C24DB710838C"),
                ("mbclean.dll", "C3B4897BD2D586C7527A0501BFF8C24DB710838C"),
                ("mbgrab.dll", "C3B4897BD2D586C7527A0501BFF8C24DB710838C"),
                ("7z.dll", "0A5E143F869DA652384B3EC6E735F6A7D9ADCD41"),
                ("mbcut.dll", "C3B4897BD2D586C7527A0501BFF8C24DB710838C"),
            };

            foreach (var (assemblyName, assemblyThumbprint) in modulesToRequire) {
                ModuleVerificationStrategy(assemblyName, assemblyThumbprint);
            }
        }

        /// <summary>
        /// Runs its steps in a fixed order: existence, then signature and thumbprint, then load.
        /// LoadLibraryEx is reached only after both checks pass, and each failure throws instead of
        /// returning a status.
        /// </summary>
        public static void ModuleVerificationStrategy(string assemblyName, string assemblyThumbprint) {
            // Built from BaseDirectory rather than the current directory, so the path that is
            // checked is the same absolute path later given to LoadLibraryEx.
            var assemblyPath = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, assemblyName);

            if (!File.Exists(assemblyPath)) {
                hasTriggeredExitDueToUnsafeModules = true;
                throw new SecurityException($"Required module not found: '{assemblyPath}'.");
            }

            if (!AuthenticodeAPI.Verify(assemblyPath, assemblyThumbprint)) {
                hasTriggeredExitDueToUnsafeModules = true;
                throw new SecurityException($"The assembly {assemblyPath} is not Authenticode-trusted or its thumbprint doesn't match the expected value.");
            }
            else {
                FileLogger.Instance.LogDebug($"{assemblyPath} is Authenticode-trusted and thumbprint matches.");
            }

            // The flags make the loader resolve this DLL's own dependencies from its directory and
            // the default search directories rather than the standard search order; the handle is
            // not stored or freed here.
            var handle = LoadLibraryEx(assemblyPath, IntPtr.Zero, LoadLibraryFlags.LOAD_LIBRARY_SEARCH_DLL_LOAD_DIR | LoadLibraryFlags.LOAD_LIBRARY_SEARCH_DEFAULT_DIRS);

            if (handle == IntPtr.Zero) {
                hasTriggeredExitDueToUnsafeModules = true;
                throw new SecurityException($"Failed to load module '{assemblyPath}' (Win32 error {Marshal.GetLastWin32Error()}).");
            }
            else {
                FileLogger.Instance.LogDebug($"Loaded {assemblyPath} into process.");
            }
        }
    }

    internal static class AuthenticodeAPI {
        /// <summary>
        /// HRESULT values as returned by WinVerifyTrust; only four of them get their own log
        /// message below, and the rest fall through to the hex message.
        /// </summary>
        private enum WinVerifyTrustResult : uint {
            Success = 0x00000000,
            TrustENoSignature = 0x800B0100,
            TrustEProviderUnknown = 0x800B0001,
            TrustESubjectFormUnknown = 0x800B0003,
            TrustESubjectNotTrusted = 0x800B0004,
            CertEExpired = 0x800B0101,
            CertERevoked = 0x800B010C,
            TrustEBadDigest = 0x80096010,
            CryptEFileError = 0x80092003,
        }

        [DllImport("wintrust.dll", CharSet = CharSet.Unicode, ExactSpelling = true)]
        static extern uint WinVerifyTrust(IntPtr hwnd, [MarshalAs(UnmanagedType.LPStruct)] Guid pgActionID, ref WINTRUST_DATA pWVTData);
        static readonly Guid WINTRUST_ACTION_GENERIC_VERIFY_V2 = new Guid("00AAC56B-CD44-11d0-8CC2-00C04FC295EE");

        /// <summary>
        /// Short-circuits: the thumbprint is read only if WinVerifyTrust succeeded, and a false
        /// from either check rejects the file.
        /// </summary>
        public static bool Verify(string dllPath, string expectedThumbprint) {
            return VerifyAuthenticode(dllPath) && VerifyThumbprint(dllPath, expectedThumbprint);
        }

        /// <summary>
        /// Mirrors the native WINTRUST_FILE_INFO, whose cbStruct must hold its marshalled size; a
        /// zero hFile makes the API open the file by its path.
        /// </summary>
        [StructLayout(LayoutKind.Sequential, CharSet = CharSet.Unicode)]
        struct WINTRUST_FILE_INFO {
            public uint cbStruct;
            public string pcwszFilePath;
            public IntPtr hFile;
            public IntPtr pgKnownSubject;

            public WINTRUST_FILE_INFO(string filePath) {
                cbStruct = (uint)Marshal.SizeOf(typeof(WINTRUST_FILE_INFO));
                pcwszFilePath = filePath;
                hFile = IntPtr.Zero;
                pgKnownSubject = IntPtr.Zero;
            }
        }

        enum WinTrustDataUIChoice : uint {
            All = 1,
            None = 2,
            NoBad = 3,
            NoGood = 4
        }

        enum WinTrustDataRevocationChecks : uint {
            None = 0,
            WholeChain = 1
        }

        enum WinTrustDataChoice : uint {
            File = 1,
            Catalog = 2,
            Blob = 3,
            Signer = 4,
            Certificate = 5
        }

        enum WinTrustDataStateAction : uint {
            Ignore = 0,
            Verify = 1,
            Close = 2,
            AutoCache = 3,
            AutoCacheFlush = 4
        }

        [Flags]
        enum WinTrustDataProvFlags : uint {
            UseIe4TrustFlag = 0x00000001,
            NoIe4ChainFlag = 0x00000002,
            NoPolicyUsageFlag = 0x00000004,
            RevocationCheckNone = 0x00000010,
            RevocationCheckEndCert = 0x00000020,
            RevocationCheckChain = 0x00000040,
            RevocationCheckChainExcludeRoot = 0x00000080,
            SaferFlag = 0x00000100,
            HashOnlyFlag = 0x00000200,
            UseDefaultOsverCheck = 0x00000400,
            LifetimeSigningFlag = 0x00000800,
            CacheOnlyUrlRetrieval = 0x00001000,
        }

        /// <summary>
        /// Passed by ref to native code, so the field order must match the native WINTRUST_DATA
        /// layout exactly.
        /// </summary>
        struct WINTRUST_DATA {
            public uint cbStruct;
            public IntPtr pPolicyCallbackData;
            public IntPtr pSIPClientData;
            public WinTrustDataUIChoice dwUIChoice;
            public WinTrustDataRevocationChecks fdwRevocationChecks;
            public WinTrustDataChoice dwUnionChoice;
            public IntPtr pInfoStruct;
            public WinTrustDataStateAction dwStateAction;
            public IntPtr hWVTStateData;
            public IntPtr pwszURLReference;
            public WinTrustDataProvFlags dwProvFlags;
            public uint dwUIContext;

            /// <summary>
            /// Copies fileInfo into unmanaged memory because pInfoStruct must point to a native
            /// structure; that block is owned by the caller, and VerifyAuthenticode releases it in
            /// its finally. StateAction Ignore means no state handle is left to close.
            /// </summary>
            public WINTRUST_DATA(WINTRUST_FILE_INFO fileInfo) {
                cbStruct = (uint)Marshal.SizeOf(typeof(WINTRUST_DATA));
                pPolicyCallbackData = IntPtr.Zero;
                pSIPClientData = IntPtr.Zero;
                dwUIChoice = WinTrustDataUIChoice.None;
                fdwRevocationChecks = WinTrustDataRevocationChecks.None;
                dwUnionChoice = WinTrustDataChoice.File;
                pInfoStruct = Marshal.AllocHGlobal(Marshal.SizeOf(typeof(WINTRUST_FILE_INFO)));
                Marshal.StructureToPtr(fileInfo, pInfoStruct, false);
                dwStateAction = WinTrustDataStateAction.Ignore;
                hWVTStateData = IntPtr.Zero;
                pwszURLReference = IntPtr.Zero;
                // Together with fdwRevocationChecks None, this asks for no revocation checking
                // during the trust check.
                dwProvFlags = WinTrustDataProvFlags.RevocationCheckNone;
                dwUIContext = 0;
            }
        }

        static bool VerifyAuthenticode(string filePath) {
            var fileInfo = new WINTRUST_FILE_INFO(filePath);
            var data = new WINTRUST_DATA(fileInfo);

            try {
                // A zero hwnd and UIChoice None mean no dialog is shown. For example, an unsigned
                // file returns 0x800B0100, which takes the TrustENoSignature branch.
                uint result = WinVerifyTrust(IntPtr.Zero, WINTRUST_ACTION_GENERIC_VERIFY_V2, ref data);

                switch ((WinVerifyTrustResult)result) {
                    case WinVerifyTrustResult.Success:
                        FileLogger.Instance.LogDebug($"{filePath}'s certificate chain verified.");
                        break;
                    case WinVerifyTrustResult.TrustENoSignature:
                        FileLogger.Instance.LogError($"{filePath} is not signed.");
                        break;
                    case WinVerifyTrustResult.CertEExpired:
                        FileLogger.Instance.LogError($"{filePath} certificate's expired.");
                        break;
                    case WinVerifyTrustResult.CertERevoked:
                        FileLogger.Instance.LogError($"{filePath} certificate was revoked.");
                        break;
                    default:
                        // Codes without a case, such as 0x80096010, are logged as eight uppercase
                        // hex digits, giving "Verification failed: 0x80096010".
                        FileLogger.Instance.LogError($"Verification failed: 0x{result:X8}");
                        break;
                }

                // Only exactly zero counts as success; the switch above only logs and does not
                // affect the result.
                return result == (uint)WinVerifyTrustResult.Success;
            }
            catch {
                // Reached when the P/Invoke call or the marshalling throws, for example if
                // wintrust.dll cannot be resolved; the file is then treated as failing.
                FileLogger.Instance.LogError($"{filePath}'s certificate chain failed trust check.");
                return false;
            }
            finally {
                // DestroyStructure frees the path string that StructureToPtr marshalled for
                // pcwszFilePath, and FreeHGlobal then frees the block itself; skipping either
                // leaks unmanaged memory on every call.
                if (data.pInfoStruct != IntPtr.Zero) {
                    Marshal.DestroyStructure(data.pInfoStruct, typeof(WINTRUST_FILE_INFO));
                    Marshal.FreeHGlobal(data.pInfoStruct);
                }
            }
        }

        static bool VerifyThumbprint(string filePath, string expectedThumbprint) {
            bool verified = false;
            try {
                // CreateFromSignedFile takes the signer certificate from the file's embedded
                // signature and throws for an unsigned file, which lands in the catch and returns
                // false.
                using (var certificateFromSignedFile = new X509Certificate2(X509Certificate.CreateFromSignedFile(filePath))) {
                    // Spaces are stripped from both sides and case is ignored, so an expected
                    // value written as "ab cd" matches a thumbprint "ABCD".
                    verified = string.Equals(certificateFromSignedFile.Thumbprint.Replace(" ", ""), expectedThumbprint.Replace(" ", ""), StringComparison.OrdinalIgnoreCase);
                }
            }
            catch {
                // Any exception, including a read failure or a null expected value, is logged as a
                // mismatch.
                FileLogger.Instance.LogError($"{filePath}'s certificate thumbprint does not match the expected value.");
                return false;
            }

            if (verified) {
                FileLogger.Instance.LogDebug($"{filePath}'s certificate thumbprint matches the expected value.");
            }
            else {
                FileLogger.Instance.LogError($"{filePath}'s certificate thumbprint does not match the expected value.");
            }

            return verified;
        }

        /// <summary>
        /// Hashes the whole file with SHA-256. BitConverter yields "0A-1B-..." and the hyphens are
        /// removed; spaces are stripped from the expected value and case is ignored, so "0a 1b"
        /// equals "0A1B". Any I/O error returns false.
        /// </summary>
        static bool VerifySha256(string filePath, string expectedSha256) {
            try {
                using (var stream = File.OpenRead(filePath))
                using (var sha256 = SHA256.Create()) {
                    byte[] hash = sha256.ComputeHash(stream);
                    string hashString = BitConverter.ToString(hash).Replace("-", "");
                    return string.Equals(hashString, expectedSha256.Replace(" ", ""), StringComparison.OrdinalIgnoreCase);
                }
            }
            catch {
                return false;
            }
        }
    }
}
