call activation_consume(@ZgUserGuid, @ActivationCode);
