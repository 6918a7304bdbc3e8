<%@ WebService Class="WebServiceStandIn.IntegrationService, WebService" %>
