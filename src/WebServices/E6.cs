/*
 * Exposes one static call per E6 web API operation. Each call passes its typed request body, the
 * base address and Response<T>.Factory to a shared Base helper chosen by HTTP verb. Account
 * creation and login use post, user reads use authenticated get, and updates use authenticated
 * patch. Each request class carries its path in RequestURL, and authenticated ones also carry a
 * bearer token. The factory lets the helper build a result holding the raw response text, an Error
 * and a success payload.
 */
using System;

using static PRIBEVIO.E6.WebServices.E6.API.Requests;
using static PRIBEVIO.E6.WebServices.E6.API.Requests.Secure;
using static PRIBEVIO.E6.WebServices.E6.API.Responses;

namespace PRIBEVIO.E6.WebServices;

using static Base;

// ALL of E6 methods
public static partial class E6
{
    /// <summary>
    /// Punctuation characters that are not allowed in display names.
    /// </summary>
    public const string DisallowedDisplayNameChars = "!\"#$%&'()*+,-./:;<=>?@[\\]^`{|}~";

    /// <summary>
    /// Sent as the customer field by the limited-user create and login requests.
    /// </summary>
    public const string LimitedUserCustomerString = "YOUR_E6_CUSTOMER_ID";

    private const string BaseE6URL = "https://api.e6golf.com/";

    public static Response<CreateOrLogin> CreateLimitedUserByEmail(CreateLimitedUserByEmail requestBody)
        => RunRequestPost<Response<CreateOrLogin>, CreateLimitedUserByEmail, CreateOrLogin, Error>(Response<CreateOrLogin>.Factory, BaseE6URL, requestBody);

    public static Response<CreateOrLogin> CreateLimitedUserByPhoneNumber(CreateLimitedUserByPhoneNumber requestBody)
        => RunRequestPost<Response<CreateOrLogin>, CreateLimitedUserByPhoneNumber, CreateOrLogin, Error>(Response<CreateOrLogin>.Factory, BaseE6URL, requestBody);

    public static Response<CreateOrLogin> CreateFullUserWithoutPhoneNumber(CreateFullUserWithoutPhoneNumber requestBody)
        => RunRequestPost<Response<CreateOrLogin>, CreateFullUserWithoutPhoneNumber, CreateOrLogin, Error>(Response<CreateOrLogin>.Factory, BaseE6URL, requestBody);

    public static Response<CreateOrLogin> CreateFullUserWithPhoneNumber(CreateFullUserWithPhoneNumber requestBody)
        => RunRequestPost<Response<CreateOrLogin>, CreateFullUserWithPhoneNumber, CreateOrLogin, Error>(Response<CreateOrLogin>.Factory, BaseE6URL, requestBody);

    public static Response<UpdateMeOrUser> GetUser(GetUser requestBody)
        => RunRequestAuthGet<Response<UpdateMeOrUser>, GetUser, UpdateMeOrUser, Error>(Response<UpdateMeOrUser>.Factory, BaseE6URL, requestBody);

    public static Response<UpdateMeOrUser> GetMe(GetMe requestBody)
        => RunRequestAuthGet<Response<UpdateMeOrUser>, GetMe, UpdateMeOrUser, Error>(Response<UpdateMeOrUser>.Factory, BaseE6URL, requestBody);

    public static Response<CreateOrLogin> LoginLimitedUserByEmail(LoginLimitedUserByEmail requestBody)
        => RunRequestPost<Response<CreateOrLogin>, LoginLimitedUserByEmail, CreateOrLogin, Error>(Response<CreateOrLogin>.Factory, BaseE6URL, requestBody);

    /// <summary>
    /// Unlike the limited email login, this call and the full login without a phone number decode
    /// into Authentication instead of CreateOrLogin.
    /// </summary>
    public static Response<Authentication> LoginLimitedUserByPhoneNumber(LoginLimitedUserByPhoneNumber requestBody)
        => RunRequestPost<Response<Authentication>, LoginLimitedUserByPhoneNumber, Authentication, Error>(Response<Authentication>.Factory, BaseE6URL, requestBody);

    public static Response<CreateOrLogin> LoginFullUserWithPhoneNumber(LoginFullUserWithPhoneNumber requestBody)
        => RunRequestPost<Response<CreateOrLogin>, LoginFullUserWithPhoneNumber, CreateOrLogin, Error>(Response<CreateOrLogin>.Factory, BaseE6URL, requestBody);

    public static Response<Authentication> LoginFullUserWithoutPhoneNumber(LoginFullUserWithoutPhoneNumber requestBody)
        => RunRequestPost<Response<Authentication>, LoginFullUserWithoutPhoneNumber, Authentication, Error>(Response<Authentication>.Factory, BaseE6URL, requestBody);

    public static Response<UpdateMeOrUser> UpdateMe(UpdateMe requestBody)
        => RunRequestAuthPatch<Response<UpdateMeOrUser>, UpdateMe, UpdateMeOrUser, Error>(Response<UpdateMeOrUser>.Factory, BaseE6URL, requestBody);

    public static Response<UpdateMeOrUser> UpdateUser(UpdateUser requestBody)
        => RunRequestAuthPatch<Response<UpdateMeOrUser>, UpdateUser, UpdateMeOrUser, Error>(Response<UpdateMeOrUser>.Factory, BaseE6URL, requestBody);

    /// <summary>
    /// Fixes the error type to Error, so callers write Response&lt;T&gt;. The constructor is
    /// private, so instances come only through Factory.
    /// </summary>
    public class Response<TSuccess> : Response<TSuccess, Error>
    {
        static Response<TSuccess> Create(string rawResponse, Error responseError, TSuccess responseSuccess)
            => new Response<TSuccess>(rawResponse, responseError, responseSuccess);

        /// <summary>
        /// Stored as a delegate so the generic Base helpers can create this closed type without a
        /// public constructor.
        /// </summary>
        public static readonly Func<string, Error, TSuccess, Response<TSuccess>> Factory = Create;

        Response(string rawResponse, Error responseError, TSuccess responseSuccess) : base(rawResponse, responseError, responseSuccess)
        {

        }
    }
}
