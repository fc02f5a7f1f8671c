/*
 * Embeds an RSA public key as a constant XML RSAKeyValue string. The string holds only a modulus
 * and an exponent and no private parameters.
 */
#nullable enable

namespace DisplayBoardServer.Render.LayoutPackages;

internal static class LayoutPackageKeys
{
    public const string PublicKeyXml = "<RSAKeyValue><Modulus>whiG9y0sgJ/mSQ/FewTKNTSa2sEpfQTMGwH+ph9UL0ZFhf/9VJVLLRfl+/WIXfWR+XSWcx3FF/WzrxoqET6bM0PmBLeGCh8vnZ5UTQYHWjzOe11UVN2Qd98qRayRaH4nZyENdficEVofXXXDKkXouzsfZ4bMSMAX9aip4pWy7F8KJB79Dc839XORIMK7Io9JkxKbQ8XkvmpqFQ5k0aD27SfhvyhFS58i90zcQnwIDswTUhJ93jI3G9f3IINdY6TOp3JdgxWXNseBdlsVwqkFlU/AoYR/p3WVLQge3DQBmAqT3YYrO9S9KapxJ1yWLtnvDy644SrC4MBewNUPNxcIabzOm4yBHk/aH/Qy28S9WhNx5yFjJb7Q/86iq8mp8xmN3K2ySCrlccfnwHmjYZ1u3Gdb3ZlXcKZfIpTTuXV5QitNqTwY/egtcoiy/qyLt8VWYCZWMcLvNDTUdKAWhdS8K8hCH/sRwB3lZT6tjcPn9QARbMYG/AtHh91g7NlblZm8UoORw3q9c7SqWzA86RKf3N7UPqIRGbwcrp8/NX4pkWZIKy5eMgdh/CIE2cnWX2bV2Gop5kVQyP70lcpPGeLPp62qOAxrj+KwWJdCY7jcP7TbmyxzwZsehoSe12vZlH3Pf5k0XzB2RYkWmsncOqNvBRT3ghyxEpWLe2HxAkeJz1E=</Modulus><Exponent>AQAB</Exponent></RSAKeyValue>";
}
