/*
 * The manifest.signed envelope: the 64-byte Ed25519 signature, then the manifest bytes it signs.
 */
using Org.BouncyCastle.Crypto.Parameters;
using Org.BouncyCastle.Crypto.Signers;

namespace Launcher.Core;

public static class Signing
{
    public const int SignatureBytes = 64;

    public static bool TryUnwrap(byte[] envelope, out byte[] manifest, out byte[] signature)
    {
        manifest = signature = [];
        if (envelope.Length <= SignatureBytes) return false;
        signature = envelope[..SignatureBytes];
        manifest = envelope[SignatureBytes..];
        return true;
    }

    /// <summary>True when any of the 32-byte public keys verifies the signature.</summary>
    public static bool Verify(byte[] manifest, byte[] signature, IReadOnlyList<byte[]> keys)
    {
        foreach (var key in keys)
        {
            if (key.Length != Ed25519PublicKeyParameters.KeySize) continue;
            var verifier = new Ed25519Signer();
            verifier.Init(false, new Ed25519PublicKeyParameters(key, 0));
            verifier.BlockUpdate(manifest, 0, manifest.Length);
            if (verifier.VerifySignature(signature)) return true;
        }
        return false;
    }
}
