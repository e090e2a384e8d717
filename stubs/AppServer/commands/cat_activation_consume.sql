-- Stand-in app server, command cat_Activation_Consume: binds the user to the customer of an unused activation code.
call activation_consume(@ZgUserGuid, @ActivationCode);
