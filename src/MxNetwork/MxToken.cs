/*
 * Base token type whose GetTokenType returns 0 unless a subclass overrides it.
 */
using System;

namespace MxNetwork
{
    public class MxToken
    {
        public MxToken()
        {

        }

        public virtual UInt32 GetTokenType()
        {
            return 0;
        }
    }
}
