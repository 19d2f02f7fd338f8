/*
 * Mail account kinds reported by Redemption. The values are set explicitly so they match the COM
 * enum's numbers.
 */
namespace Redemption
{
    using System;
    using System.Runtime.InteropServices;

    [TypeIdentifier("2d5e2d34-bed5-4b9f-9793-a31e26e6806e", "Redemption.rdoAccountType"), Guid("F8117341-8067-49BF-A2A9-E2DC371477E1")]
    public enum rdoAccountType
    {
        atPOP3 = 0,
        atIMAP = 1,
        atHTTP = 2,
        atExchange = 3,
        atMAPI = 4,
        atLDAP = 5,
        atOther = 6,
        atPST = 7,
        atEAS = 8
    }
}
