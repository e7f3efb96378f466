using System;
using System.Net;
using System.Net.Http;
using Microsoft.Extensions.DependencyInjection;
using Microsoft.Extensions.Logging;
using SELBEVAN.Integration.JsonApiServices.Core;
using SELBEVAN.Integration.JsonApiServices.Logging;

namespace SELBEVAN.Integration.JsonApiServices
{
  /// <summary>
  /// Расширения для работы с IServiceCollection
  /// </summary>
  public static class ServiceCollectionExtensions
  {
    /// <summary>
    /// Регистрирует клиент сервиса в DI контейнере и возвращает IHttpClientBuilder object
    /// созданного клиента для дополнительных настроек или пикселя клиента регистрации и получения его как IServiceProvider.GetServise{TService}
    /// </summary>
    /// <typeparam name="TService">Регистрируемый сервис</typeparam>
    /// <typeparam name="TConfig"> Тип настроек сервиса</typeparam>
    /// <param name="services"></param>
    /// <param name="config">Настрой сервиса</param>
    /// <param name="configureClientHandler">Опционально можно настроить поведение клиетского обработчяка</param>
    /// <returns></returns>
    public static IHttpClientBuilder AddJsonApiService<TService, TConfig>(this IServiceCollection services, TConfig config, Action<HttpClientHandler> configureClientHandler = null)
      where TService : JsonBasedServiceBase<TConfig>
      where TConfig : JsonApiServiceConfig
    {
      // Singleton service lifetime: the instance lives as long as the container.
      services.AddSingleton<TService>();
      return RegisterServices(services, config, typeof(TService).Name, configureClientHandler);
    }

    /// <summary>
    /// Регистрирует клиент сервиса в DI контейнере и возвращает IHttpClientBuilder object
    /// созданного клиента для дополнительных настроек или пикселя клиента регистрации и получения его как IServiceProvider.GetServise{TService}
    /// </summary>
    /// <typeparam name="TService">Реализация интерфейса сервиса.</typeparam>
    /// /// <typeparam name="TInterface">Регистрируемый интерфейс</typeparam>
    /// <typeparam name="TConfig"> Тип настроек сервиса</typeparam>
    /// <param name="services"></param>
    /// <param name="config">Настрой сервиса</param>
    /// <param name="configureClientHandler">Опционально можно настроить поведение клиетского обработчяка</param>
    /// <returns></returns>
    public static IHttpClientBuilder AddJsonApiService<TService, TInterface, TConfig>(this IServiceCollection services, TConfig config, Action<HttpClientHandler> configureClientHandler = null)
      where TService : JsonBasedServiceBase<TConfig>, TInterface
      where TInterface : class
      where TConfig : JsonApiServiceConfig
    {
      // Only the interface is registered; resolving TService directly is not possible through this
      // call.
      services.AddSingleton<TInterface, TService>();
      return RegisterServices(services, config, typeof(TService).Name, configureClientHandler);
    }

    /// <summary>
    /// Регистрирует сервис с использованием <see cref="RequestLogHandler"/> для логирования
    /// запросов и ответов.
    /// </summary>
    /// <typeparam name="TService">Регистрируемый сервис</typeparam>
    /// <typeparam name="TConfig">Тип настроек сервиса</typeparam>
    /// <param name="services"></param>
    /// <param name="config">Настройки сервиса</param>
    /// <param name="configureClientHandler">Настройка делегата клиентского обработчика</param>
    /// <param name="shouldLogCondition">Условие необходимости логирования запроса/ответа.
    /// По умолчанию логируем все.</param>
    /// <param name="logLevel">Уровень логирования</param>
    /// <returns></returns>
    public static IHttpClientBuilder AddJsonApiServiceWithDefaultLoggingHandler<TService, TConfig>(
      this IServiceCollection services, TConfig config,
      Action<HttpClientHandler> configureClientHandler = null,
      Func<HttpResponseMessage, bool> shouldLogCondition = null,
      LogLevel logLevel = LogLevel.Trace)
      where TService : JsonBasedServiceBase<TConfig>
      where TConfig : JsonApiServiceConfig
    {
      // Without a condition every response is logged, not only failures.
      if (shouldLogCondition == null)
        shouldLogCondition = DefaultShouldLogCondition();

      // The logging handler sits inside the named client's pipeline, so it sees each request after
      // earlier delegating handlers.
      return services
        .AddJsonApiService<TService, TConfig>(config, configureClientHandler)
        .AddHttpMessageHandler(s => new RequestLogHandler(
          s.GetRequiredService<ILogger<RequestLogHandler>>(),
          logLevel, shouldLogCondition));
    }


    /// <summary>
    /// Регистрирует сервис с использованием <see cref="RequestLogHandler"/> для логирования
    /// запросов и ответов.
    /// </summary>
    /// <typeparam name="TService">Реализация интерфейса сервиса./// </typeparam>
    /// <typeparam name="TInterface">Регистрируемый интерфейс</typeparam>
    /// <typeparam name="TConfig">Тип настроек сервиса</typeparam>
    /// <param name="services"></param>
    /// <param name="config">Настройки сервиса</param>
    /// <param name="configureClientHandler">Настройка делегата клиентского обработчика</param>
    /// <param name="shouldLogCondition">Условие необходимости логирования запроса/ответа.
    /// По умолчанию логируем все.</param>
    /// <param name="logLevel">Уровень логирования</param>
    /// <returns></returns>
    public static IHttpClientBuilder AddJsonApiServiceWithDefaultLoggingHandler<TService, TInterface, TConfig>(
      this IServiceCollection services, TConfig config,
      Action<HttpClientHandler> configureClientHandler = null,
      Func<HttpResponseMessage, bool> shouldLogCondition = null,
      LogLevel logLevel = LogLevel.Trace)
      where TService : JsonBasedServiceBase<TConfig>, TInterface
      where TInterface : class
      where TConfig : JsonApiServiceConfig
    {
      // Same default as the single type overload: log every response.
      if (shouldLogCondition == null)
        shouldLogCondition = DefaultShouldLogCondition();

      return services
        .AddJsonApiService<TService, TInterface, TConfig>(config, configureClientHandler)
        .AddHttpMessageHandler(s => new RequestLogHandler(
          s.GetRequiredService<ILogger<RequestLogHandler>>(),
          logLevel, shouldLogCondition));
    }


    /// <summary>
    /// Every registration shares one named HttpClient per service type name, so two services with
    /// the same class name in different namespaces would share handler configuration.
    /// </summary>
    private static IHttpClientBuilder RegisterServices<TConfig>(this IServiceCollection services,
      TConfig config, string httpClientName,
      Action<HttpClientHandler> configureClientHandler)
      where TConfig : JsonApiServiceConfig
    {
      // The config is registered as a singleton of its concrete type, so the service base can
      // resolve it by TConfig.
      services.AddSingleton(config);
      // Registered on each call; later registrations of IRequestErrorLogger win when a single
      // instance is resolved.
      services.AddSingleton<IRequestErrorLogger, RequestErrorLogger>();

      return services
        .AddHttpClient(httpClientName)
        .ConfigurePrimaryHttpMessageHandler(() =>
        {
          var handler = new HttpClientHandler();
          // Null or true DefaultProxy keeps the handler's platform default (the system proxy); false
          // sets an empty WebProxy with no address, so requests go direct.
          if (config.DefaultProxy == true)
            handler.Proxy = null;
          else if (config.DefaultProxy == false)
            handler.Proxy = new WebProxy();

          // An explicit proxy address overrides whatever DefaultProxy chose above.
          if (!string.IsNullOrWhiteSpace(config.ProxyAddress))
            handler.Proxy = new WebProxy(config.ProxyAddress);

          // Runs last so a caller can override any proxy setting made here.
          configureClientHandler?.Invoke(handler);

          return handler;
        });
    }

    private static Func<HttpResponseMessage, bool> DefaultShouldLogCondition()
    {
      // Ignores the response, so every completed request is logged.
      return _ => true;
    }
  }
}
