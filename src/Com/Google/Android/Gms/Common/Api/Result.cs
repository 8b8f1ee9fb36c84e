using UnityEngine;

namespace Com.Google.Android.Gms.Common.Api
{
    public interface Result
    {
        /**
         * The Status of the operation.
         *
         * @return the Status of the operation.
         */
        Status getStatus();
    }
}
